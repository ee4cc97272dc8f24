/*
 * Routed event data for a mouse press on a terminal field, carrying the field and the button;
 * setters are internal, so only this assembly can change them.
 */
using System.Windows;
using System.Windows.Input;
using UiPath.Terminal.Data;

namespace UiPath.Terminal.View
{
    public class TerminalFieldMouseDownEventArgs : RoutedEventArgs
    {
        public MouseButton MouseButton { get; internal set; }
        public TerminalField TerminalField { get; internal set; }

        public TerminalFieldMouseDownEventArgs(RoutedEvent routedEvent, TerminalField field, MouseButton mouseButton) : base(routedEvent)
        {
            TerminalField = field;
            MouseButton = mouseButton;
        }
    }
}
