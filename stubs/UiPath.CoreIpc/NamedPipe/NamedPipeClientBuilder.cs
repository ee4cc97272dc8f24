// Stand-in IPC library: the client side of a named-pipe contract, with callbacks from the host.
using System;
using System.IO.Pipes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace UiPath.CoreIpc.NamedPipe
{
    public class NamedPipeClientBuilder<TService, TCallback> where TService : class where TCallback : class
    {
        private const int ConnectTimeoutMS = 10000;
        private readonly string _pipeName;
        private readonly IServiceProvider _serviceProvider;
        private TimeSpan _requestTimeout = TimeSpan.FromSeconds(40);
        private TCallback _callback;

        public NamedPipeClientBuilder(string pipeName, IServiceProvider serviceProvider)
        {
            _pipeName = pipeName;
            _serviceProvider = serviceProvider;
        }

        public NamedPipeClientBuilder<TService, TCallback> RequestTimeout(TimeSpan timeout)
        {
            _requestTimeout = timeout;
            return this;
        }

        public NamedPipeClientBuilder<TService, TCallback> CallbackInstance(TCallback callback)
        {
            _callback = callback;
            return this;
        }

        /// <summary>
        /// The pipe is opened by the first call, so a proxy can be built before its host serves.
        /// </summary>
        public TService Build()
        {
            var serializer = _serviceProvider.GetRequiredService<JsonSerializer>();
            var logger = _serviceProvider.GetService<ILoggerFactory>()?.CreateLogger("UiPath.CoreIpc");
            // The connection is made once and kept. Once the pipe closes, or if the first connect
            // fails (Lazy keeps that exception), every call fails, unlike UiPath.CoreIpc, which
            // connects again on a later call.
            var connection = new Lazy<Connection>(() =>
            {
                var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                pipe.Connect(ConnectTimeoutMS);
                return new Connection(pipe, serializer, logger) { LocalInstance = _callback, LocalContract = typeof(TCallback) };
            });
            return ContractProxy.Create<TService>(() => connection.Value, _requestTimeout);
        }
    }
}
