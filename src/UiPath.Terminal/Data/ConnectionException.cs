/*
 * An exception for terminal connections that carries a result code and a connection status
 * alongside its message; both can also be set after construction.
 */
using System;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Data
{
    public class ConnectionException : Exception
    {
        public TerminalResultCode Error { get; set; }
        public ConnectionStatus Status { get; set; }

        public ConnectionException(string message, TerminalResultCode error, ConnectionStatus status) : base(message)
        {
            Error = error;
            Status = status;
        }
    }
}
