// Stand-in IPC library: the host side, serving one contract instance on a named pipe.
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace UiPath.CoreIpc.NamedPipe
{
    public class NamedPipeServiceBuilder<TService> where TService : class
    {
        private readonly string _pipeName;
        private readonly IServiceProvider _serviceProvider;
        private TService _service;

        public NamedPipeServiceBuilder(string pipeName, IServiceProvider serviceProvider)
        {
            _pipeName = pipeName;
            _serviceProvider = serviceProvider;
        }

        public NamedPipeServiceBuilder<TService> ServiceInstance(TService service)
        {
            _service = service;
            return this;
        }

        /// <summary>
        /// Serves the clients one after another until the token is cancelled; the pipe exists once
        /// the returned task has started.
        /// </summary>
        public Task RunAsync(CancellationToken cancellationToken = default)
        {
            var serializer = _serviceProvider.GetRequiredService<JsonSerializer>();
            var logger = _serviceProvider.GetService<ILoggerFactory>()?.CreateLogger("UiPath.CoreIpc");
            // There is one server instance, so while one client is connected any other client
            // waits, unlike UiPath.CoreIpc, whose host serves several clients at once.
            var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    await pipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                    await new Connection(pipe, serializer, logger) { LocalInstance = _service, LocalContract = typeof(TService) }.Completion.ConfigureAwait(false);
                    pipe.Dispose();
                    pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                }
            });
        }
    }
}
