/*
 * Declares a terminal session wrapper on top of ITerminalActions. It exposes the connection
 * endpoint and state, the cursor position, and field lookup by screen position. It also offers
 * connect and disconnect, and events for connection, cursor, screen and key changes.
 */
using Attachmate.Reflection;
using System;
using UiPath.Terminal.Data;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.Attachmate
{
    internal interface ITerminalProxy : ITerminalActions
    {
        /// <summary>
        /// Returns the underlying terminal object
        /// </summary>
        public object InnerTerminal { get; }
        public string SessionFilePath { get; }
        public bool IsConnected { get; }
        public string Host { get; set; }
        public int Port { get; set; }
        public int CursorRow { get; }
        public int CursorColumn { get; }
        public event EventHandler Connected, Disconnected, Closed, CursorChanged, ScreenChanged;
        public event KeysSentEventHandler KeysSent;

        TerminalField GetField(int row, int column);
        ReturnCode Connect();
        void Disconnect();
    }

    /// <summary>
    /// Signature of the KeysSent event, whose data arrives in a UKeysSentEventArgs.
    /// </summary>
    public delegate void KeysSentEventHandler(object sender, UKeysSentEventArgs args);
}
