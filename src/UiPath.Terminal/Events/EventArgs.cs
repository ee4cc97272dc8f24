/*
 * Event payloads for the terminal client's events. Each class takes its values in the constructor
 * and exposes them through get-only properties, so a raised event's data cannot be changed by a
 * handler.
 */
using System;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Events
{
    public class ScreenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// EhllTerminal fills this with a fresh GetScreen snapshot taken on its poll thread.
        /// </summary>
        public ScreenChangedEventArgs(ScreenData screen) => Screen = screen;
        public ScreenData Screen { get; }
    }

    public class FieldChangedEventArgs : EventArgs
    {
        public FieldChangedEventArgs(TerminalField field, CursorPosition cursor)
        {
            Field = field;
            Cursor = cursor;
        }
        public TerminalField Field { get; }
        public CursorPosition Cursor { get; }
    }

    public class CursorChangedEventArgs : EventArgs
    {
        public CursorChangedEventArgs(CursorPosition cursor) => Cursor = cursor;
        public CursorPosition Cursor { get; }
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Status and error are separate: EhllTerminal reports a lost link as Disconnected with
        /// Success as the error.
        /// </summary>
        public ConnectionChangedEventArgs(ConnectionStatus status, TerminalResultCode error)
        {
            Status = status;
            Error = error;
        }
        public ConnectionStatus Status { get; }
        public TerminalResultCode Error { get; }
    }

    public class TerminalErrorEventArgs : EventArgs
    {
        public TerminalErrorEventArgs(TerminalResultCode error) => Error = error;
        public TerminalResultCode Error { get; }
    }

    public class ControlKeyReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// EhllTerminal never raises the event that carries this, since its add and remove
        /// accessors are empty.
        /// </summary>
        public ControlKeyReceivedEventArgs(ControlKey key) => Key = key;
        public ControlKey Key { get; }
    }
}
