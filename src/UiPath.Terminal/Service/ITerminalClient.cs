using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Defines the operations that must be provided by a terminal provider.
    /// </summary>
    /// <remarks>
    /// See also <see cref="ITerminalActions"/> and <see cref="ITerminalEvents"/>.
    /// </remarks>
    public interface ITerminalClient : ITerminalActions, ITerminalEvents
    {
        /// <summary>
        /// Gets a value indicating whether the client is connected to the terminal.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Connects to the terminal using the provided information.
        /// </summary>
        /// <param name="connectionData">The connection data.</param>
        /// <returns>The call result.</returns>
        /// <exception cref="FaultException{TerminalResultCode}">Thrown if the connection succeeded, but the terminal was not ready within the configured time, <see cref="TerminalConnectionData.WaitScreenReady"/>,
        /// or <see cref="TerminalConnectionData.WaitKbEnabled"/>.</exception>
        TerminalResultCode Connect(ConnectionData connectionData);

        /// <summary>
        /// Disconnects the terminal.
        /// </summary>
        TerminalResultCode Disconnect();
    }
}
