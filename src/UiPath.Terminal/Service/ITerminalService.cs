using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Provides the methods exposed by the terminal manager Windows service.
    /// </summary>
    public interface ITerminalService
    {
        /// <summary>
        /// Checks if the service is responding.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the ping succeeded, false otherwise.</returns>
        Task<bool> Ping(CancellationToken cancellationToken = default);
        /// <summary>
        /// Starts a new <c>IPC</c> host process if not already started and asks it to connect to the terminal.
        /// </summary>
        /// <param name="connectionData">The terminal connection data.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="message">The <c>IPC</c> call message.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<TerminalResultCode> Connect(ConnectionData connectionData, CommandOptions options, Message message, CancellationToken cancellationToken = default);
        /// <summary>
        /// Asks the <c>IPC</c> host process to disconnect from the terminal.
        /// </summary>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<TerminalResultCode> Disconnect(CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Asks the <c>IPC</c> host process to gracefully shut down so the terminal service may be stopped at some point.
        /// </summary>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<TerminalResultCode> Shutdown(CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets the information from the screen.
        /// </summary>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The <see cref="ScreenData"/>.</returns>
        Task<ScreenData> GetScreen(CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Moves the cursor to a specified position on the screen.
        /// </summary>
        /// <param name="cursor">The desired position.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <see cref="CursorPosition.Row"/> or <see cref="CursorPosition.Column"/> value is out of range.</exception>
        Task<TerminalResultCode> MoveCursor(CursorPosition cursor, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Sets the content of a field.
        /// </summary>
        /// <param name="criteria">The field search criteria.</param>
        /// <param name="text">The field content.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <see cref="TerminalField.Number"/> has an invalid value.</exception>
        /// <exception cref="FaultException{TerminalResultCode}">Thrown if the requested field was not found on the screen. If <see cref="TerminalField.Number"/> has its default value, an exception is thrown if multiple fields
        /// match the provided search criteria.</exception>
        Task<TerminalResultCode> SetField(TerminalField criteria, string text, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets the contents of a terminal screen field.
        /// </summary>
        /// <param name="criteria">The field search criteria.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The field content as a string, possibly trimmed.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <see cref="TerminalField.Number"/> has an invalid value.</exception>
        /// <exception cref="FaultException{TerminalResultCode}">Thrown if the requested field was not found on the screen. If <see cref="TerminalField.Number"/> has its default value, an exception is thrown if multiple fields
        /// match the provided search criteria.</exception>
        Task<string> GetField(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets the whole screen content.
        /// </summary>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The screen content as a string.</returns>
        Task<string> GetText(CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets a terminal area.
        /// </summary>
        /// <param name="criteria">The <see cref="TerminalField"/> where only the position and length are used.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The screen area content.</returns>
        Task<string> GetScreenArea(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Sends the specified keys to the terminal.
        /// </summary>
        /// <param name="keys">The keys to send.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result as a <see cref="TerminalResultCode"/> value, when an unsuccessful code is returned not all keys could be typed.</returns>
        Task<TerminalResultCode> SendKeys(string keys, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Sends a control key.
        /// </summary>
        /// <param name="key">The control key.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result as a <see cref="TerminalResultCode"/> value.</returns>
        /// <exception cref="NotImplementedException">Thrown if the key is not supported.</exception>
        Task<TerminalResultCode> SendControlKey(ControlKey key, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Waits until the provided text is displayed on the screen or the timeout occurs.
        /// </summary>
        /// <param name="criteria">The terminal screen area where the text is expected to be displayed, use <see cref="TerminalField.Empty"/> to match the whole screen.</param>
        /// <param name="text">The text to wait for.</param>
        /// <param name="matchCase">Whether to match case.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result as a <see cref="TerminalResultCode"/> value.</returns>
        /// <exception cref="FaultException{TerminalResultCode}">Thrown if the requested text was not found within the specified time span. If the terminal focus is not on a field, an exception is thrown after
        /// the timeout.</exception>
        Task<TerminalResultCode> WaitText(TerminalField criteria, string text, bool matchCase, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets the text at a given position.
        /// </summary>
        /// <param name="criteria">The <see cref="TerminalField"/> used to extract position and length. The <see cref="TerminalField.Content"/> is ignored.</param>
        /// <param name="length">An optional text length, read from the <paramref name="criteria"/> when null.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The text at the provided position.</returns>
        Task<string> GetTextAtPosition(TerminalField criteria, int? length, CommandOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gets the color of the character at a given position.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="options">Allows configuring per call settings like abort support and timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The character color.</returns>
        Task<Color> GetColorAtPosition(int row, int column, CommandOptions options, CancellationToken cancellationToken = default);
    }
}
