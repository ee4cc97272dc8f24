/*
 * Forwards each ITerminalService call to a named-pipe client built with UiPath.CoreIpc, which also
 * routes host callbacks to the supplied ITerminalCallback. The client is built once in the
 * constructor from the service address and callback, and every operation awaits the matching
 * channel method. When a call throws, LogAndDisconnect traces the error and tells the callback the
 * connection is gone, and the method returns a failure value that suits its type: the host I/O
 * error code, false, black, an error ScreenData, or JSON of a TextWithResultCode with empty text.
 * Disconnect also gives up after a fixed wait, and Shutdown ignores failures and then clears the
 * proxy's references.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using UiPath.CoreIpc;
using UiPath.CoreIpc.NamedPipe;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    internal class TerminalServiceProxy
        : ITerminalService
    {
        /// <summary>
        /// Time in milliseconds that Disconnect waits for the host's reply before it reports
        /// Timeout.
        /// </summary>
        const int DISCONNECT_TIMEOUT = 2000;

        /// <summary>
        /// The named-pipe address used to build the channel; Release sets it to null.
        /// </summary>
        protected string _serviceAddress = string.Empty;
        /// <summary>
        /// The IPC client proxy; all operations go through it, and Release sets it to null.
        /// </summary>
        protected ITerminalService _channel;
        /// <summary>
        /// Receives callbacks from the host and the Disconnected notice sent by LogAndDisconnect.
        /// </summary>
        protected ITerminalCallback _callbackImpl;

        internal TerminalServiceProxy(
            string serviceAddress,
            ITerminalCallback callbackImpl)
        {
            _serviceAddress = serviceAddress;
            _callbackImpl = callbackImpl;

            // Both fields must be assigned before this, because Initialize reads them to build the
            // client.
            Initialize();
        }

        ~TerminalServiceProxy()
        {
            // Only drops the references held by this object.
            Release();
        }

        protected void Initialize()
        {
            var services = ConfigureServices();
            // The request timeout comes from ServiceConfig, and the callback instance lets the
            // host call back into _callbackImpl over the same pipe.
            _channel = new NamedPipeClientBuilder<ITerminalService, ITerminalCallback>(_serviceAddress, services)
                    .RequestTimeout(ServiceConfig.WcfReceiveTimeout)
                    .CallbackInstance(_callbackImpl)
                    .Build();
        }

        protected void Release()
        {
            _channel = null;
            _callbackImpl = null;
            _serviceAddress = null;
        }        

        public async Task<bool> Ping(CancellationToken cancellationToken = default)
        {
            try
            {
                // An exception here, such as a broken pipe, is turned into a false result after
                // the disconnect notice.
                return await _channel.Ping(cancellationToken);
            }
            catch(Exception e)
            {
                LogAndDisconnect(e);
                return false;
            }
        }

        public async Task<TerminalResultCode> Connect(ConnectionData connectionData, CommandOptions options, Message message, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.Connect(connectionData, options, message, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);
                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<TerminalResultCode> Disconnect(CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                var task = _channel.Disconnect(options, cancellationToken);
                // Task.WhenAny finishes on whichever task ends first, so this await lasts at most
                // DISCONNECT_TIMEOUT; the disconnect request itself keeps running if the delay
                // wins.
                await Task.WhenAny(task, Task.Delay(DISCONNECT_TIMEOUT)).ConfigureAwait(false);

                // If the call completed but faulted, reading Result throws, and the catch below
                // turns that into the I/O error code.
                if (task.IsCompleted)
                    return task.Result;
                else
                    return TerminalResultCode.Timeout;
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);
                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<TerminalResultCode> Shutdown(CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                // An exception is expected here, since the host may end the pipe while shutting
                // down, so every failure is swallowed.
                await _channel.Shutdown(options, cancellationToken);
            }
            catch 
            {
                // Do nothing, this is the normal flow
            }

            // The proxy clears its references even when the shutdown call failed, and reports
            // Success either way.
            Release();

            return TerminalResultCode.Success;
        }

        public async Task<ScreenData> GetScreen(CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetScreen(options, cancellationToken);
            }
            catch(Exception e)
            {
                LogAndDisconnect(e);

                // The failure is reported through the Error field of the returned ScreenData
                // instead of a separate result code.
                return new ScreenData()
                {
                    Error = TerminalResultCode.UiPathTeminalHostIOError
                };
            }
        }

        public async Task<Color> GetColorAtPosition(int row, int column, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetColorAtPosition(row, column, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                // Black is returned on failure, so callers cannot tell it from a real black cell
                // by the value alone; the disconnect callback is the only sign.
                return Color.Black;
            }
        }

        public async Task<TerminalResultCode> MoveCursor(CursorPosition cursor, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.MoveCursor(cursor, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<TerminalResultCode> SetField(TerminalField criteria, string text, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.SetField(criteria, text, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<string> GetField(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetField(criteria, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                // Text operations return their result as a JSON string, so the failure is packed
                // the same way: empty text together with the host I/O error code.
                var textAndResultCode = new TextWithResultCode
                {
                    Text = "",
                    ResultCode = TerminalResultCode.UiPathTeminalHostIOError
                };

                // Newtonsoft.Json serializes the object with its property names, giving callers
                // the same shape they parse on success.
                return JsonConvert.SerializeObject(textAndResultCode);
            }
        }

        public async Task<string> GetText(CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetText(options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                var textAndResultCode = new TextWithResultCode
                {
                    Text = "",
                    ResultCode = TerminalResultCode.UiPathTeminalHostIOError
                };

                return JsonConvert.SerializeObject(textAndResultCode);
            }
        }

        public async Task<string> GetTextAtPosition(TerminalField criteria, int? length, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetTextAtPosition(criteria, length, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                var textAndResultCode = new TextWithResultCode
                {
                    Text = "",
                    ResultCode = TerminalResultCode.UiPathTeminalHostIOError
                };

                return JsonConvert.SerializeObject(textAndResultCode);
            }
        }

        public async Task<TerminalResultCode> SendKeys(string keys, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.SendKeys(keys, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<TerminalResultCode> SendControlKey(ControlKey key, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.SendControlKey(key, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<TerminalResultCode> WaitText(TerminalField criteria, string text, bool matchCase, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.WaitText(criteria, text, matchCase, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                return TerminalResultCode.UiPathTeminalHostIOError;
            }
        }

        public async Task<string> GetScreenArea(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default)
        {
            try
            {
                return await _channel.GetScreenArea(criteria, options, cancellationToken);
            }
            catch (Exception e)
            {
                LogAndDisconnect(e);

                var textAndResultCode = new TextWithResultCode
                {
                    Text = "",
                    ResultCode = TerminalResultCode.UiPathTeminalHostIOError
                };

                return JsonConvert.SerializeObject(textAndResultCode);
            }
        }

        private static IServiceProvider ConfigureServices()
        {
            // The trace-source logger uses a switch set to "All", so every log level reaches
            // Trace; AddIpc registers the CoreIpc services that the client builder takes from this
            // provider.
            var services = new ServiceCollection()
                .AddLogging(b => b.AddTraceSource(new SourceSwitch("", "All")))
                .AddIpc();

            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Called from the catch block of every operation except Shutdown.
        /// </summary>
        private void LogAndDisconnect(Exception e)
        {
            Trace.TraceError($"Exception encountered while communicating with UiPathTerminalHost: {e.Message}");
            Trace.TraceError(e.StackTrace);
            // The callback receives Disconnected with the host I/O error code whatever exception
            // occurred, so the caller treats any communication failure as a lost connection.
            _callbackImpl.ConnectionChanged(ConnectionStatus.Disconnected, TerminalResultCode.UiPathTeminalHostIOError);
        }
    }
}
