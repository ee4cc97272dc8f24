using System;
using System.Drawing;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Defines the actions that must be implemented by a <see cref="ITerminalClient"/> endpoint.
    /// </summary>
    public interface ITerminalActions
    {
        /// <summary>
        /// Gets the information from the screen.
        /// </summary>
        /// <returns>The <see cref="ScreenData"/></returns>
        ScreenData GetScreen();
        /// <summary>
        /// Gets the color of the character at a given position.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>The character color.</returns>
        Color GetColorAtPosition(int row, int column);
        /// <summary>
        /// Moves the cursor to a specified position on the screen.
        /// </summary>
        /// <param name="row">The desired row.</param>
        /// <param name="column">The desired column.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if the <paramref name="row"/> or <paramref name="column"/> value is out of range.</exception>
        TerminalResultCode MoveCursor(int row, int column);
        /// <summary>
        /// Sets the content of a <see cref="TerminalField"/>.
        /// </summary>
        /// <param name="criteria">The field search criteria.</param>
        /// <param name="text">The field content.</param>
        /// <param name="actualText">Returns the actual value of the set field.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if <see cref="TerminalField.Number"/> has an invalid value.</exception>
        /// <exception cref="UiPath.CoreIpc.FaultException">Thrown if the requested field was not found on the screen. If <see cref="TerminalField.Number"/> has its default value, an exception is thrown if multiple
        /// fields match the provided search criteria.</exception>
        TerminalResultCode SetField(TerminalField criteria, string text, out string actualText);
        /// <summary>
        /// Waits until the provided text is displayed on the screen or the timeout occurs.
        /// </summary>
        /// <param name="criteria">The terminal screen area where the text is expected to be displayed, use <see cref="TerminalField.Empty"/> to match the whole screen.</param>
        /// <param name="text">The text to wait for.</param>
        /// <param name="matchCase">Whether to match case.</param>
        /// <param name="timeout">The timeout in milliseconds, 0 for no timeout. When timeout occurs, an exception is thrown.</param>
        /// <exception cref="FaultException">Thrown if the requested text was not found within the specified time span. If the terminal focus is not on a field, an exception is thrown
        /// after the timeout.</exception>
        TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout);
        /// <summary>
        /// Sends the specified keys to the terminal.
        /// </summary>
        /// <param name="keys">The keys to send.</param>
        /// <returns>The call result, when an unsuccessful code is returned not all keys could be typed.</returns>
        TerminalResultCode SendKeys(string keys);
        /// <summary>
        /// Sends the desired control key.
        /// </summary>
        /// <param name="key">The control key to send.</param>
        /// <returns>The call result.</returns>
        /// <exception cref="NotImplementedException">Thrown if the key is not implemented by the underlying emulator.</exception>
        TerminalResultCode SendControlKey(ControlKey key);
        /// <summary>
        /// Waits until the screen is ready.
        /// </summary>
        /// <param name="timeout">The time to wait for screen readiness in milliseconds.</param>
        /// <exception cref="FaultException">Thrown if the screen is not ready within the specified time span.</exception>
        TerminalResultCode WaitScreenReady(int timeout);
        /// <summary>
        /// Waits until the keyboard is enabled.
        /// </summary>
        /// <param name="timeout">The time to wait for screen readiness in milliseconds.</param>
        /// <exception cref="FaultException">Thrown if the keyboard is not enabled within the specified time span.</exception>
        TerminalResultCode WaitKbEnabled(int timeout);
    }
}
