// Stand-in IPC library: the per-call message; on the host it leads back to the calling client.
using System;

namespace UiPath.CoreIpc
{
    public class Message
    {
        private readonly Connection _connection;

        public Message()
        {
        }

        internal Message(Connection connection) => _connection = connection;

        /// <summary>
        /// The calling client's callback contract, reached over the same connection.
        /// </summary>
        public TCallback GetCallback<TCallback>(TimeSpan requestTimeout) where TCallback : class =>
            _connection == null ? null : ContractProxy.Create<TCallback>(_connection, requestTimeout);
    }
}
