using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Events
{
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.ScreenChanged"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void ScreenChangedEventHandler(object sender, ScreenChangedEventArgs e);
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.FieldChanged"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void FieldChangedEventHandler(object sender, FieldChangedEventArgs e);
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.CursorChanged"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void CursorChangedEventHandler(object sender, CursorChangedEventArgs e);
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.ConnectionChanged"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void ConnectionChangedEventHandler(object sender, ConnectionChangedEventArgs e);
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.TerminalErrorRaised"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void TerminalErrorEventHandler(object sender, TerminalErrorEventArgs e);
    /// <summary>
    /// Event handler delegate for <see cref="ITerminalEvents.ControlKeyReceived"/> event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void ControlKeyReceivedEventHandler(object sender, ControlKeyReceivedEventArgs e);
}
