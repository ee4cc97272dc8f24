using UiPath.Terminal.Events;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Defines events raised by a <see cref="ITerminalClient"/> endpoint.
    /// </summary>
    public interface ITerminalEvents
    {
        /// <summary>
        /// Event triggered when the screen content changes.
        /// </summary>
        event ScreenChangedEventHandler ScreenChanged;
        /// <summary>
        /// Event raised when the terminal field content changes.
        /// </summary>
        event FieldChangedEventHandler FieldChanged;
        /// <summary>
        /// Event raised when the cursor changed.
        /// </summary>
        event CursorChangedEventHandler CursorChanged;
        /// <summary>
        /// Event raised when the service changes the connection status.
        /// </summary>
        event ConnectionChangedEventHandler ConnectionChanged;
        /// <summary>
        /// Event triggered when the service encounters an error.
        /// </summary>
        event TerminalErrorEventHandler TerminalErrorRaised;
        /// <summary>
        /// Event guaranteed to be raised when a control key is received from the terminal user.
        /// </summary>
        event ControlKeyReceivedEventHandler ControlKeyReceived;
    }
}
