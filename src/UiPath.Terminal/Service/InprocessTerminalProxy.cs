/*
 * Runs terminal service calls in the current process by forwarding each one to a
 * TerminalServiceImpl that the constructor builds for the chosen provider. Each call runs
 * synchronously and is wrapped in an already-completed task to fit the async ITerminalService
 * interface. When ServiceImpl is null, because the provider type matched no case or Release ran,
 * each command method returns a fallback value instead of throwing. Text queries return a
 * TextWithResultCode serialized to JSON, so callers must deserialize it to get both the text and
 * the code.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Generic.EHLLApi;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal.Service
{
    /// <summary>
    /// Executes all Terminal commands in the same process.
    /// </summary>
    internal class InprocessTerminalProxy : ITerminalService
    {
        /// <summary>
        /// Null until a supported provider is chosen, and null again after Release; every command
        /// method checks it before use.
        /// </summary>
        protected TerminalServiceImpl ServiceImpl;

        internal InprocessTerminalProxy(ConnectionData connectionData, ITerminalCallback callbackImpl, string sshUser, SecureString sshPassword)
        {
            // Only three provider types are handled; for any other value no exception is thrown
            // and ServiceImpl stays null, so every later call gets its fallback.
            switch (connectionData.ProviderType)
            {
                case TerminalProviderType.UiPath:
                    // The old provider is rejected at construction, with a message naming its
                    // replacement.
                    throw new NotImplementedException(string.Format("The {0} provider is now deprecated. Use {1}", UiPath_Terminal.UiPathInternalProvider, UiPath_Terminal.UiPathNewProvider));
                case TerminalProviderType.Generic:
                    ServiceImpl = new TerminalServiceImpl(new EhllTerminal(), callbackImpl);
                    break;
                case TerminalProviderType.UiPathNew:
                    // Only this provider receives the SSH credentials; the Generic branch ignores
                    // them.
                    ServiceImpl = new TerminalServiceImpl(new UiPathTerminalTT(sshUser, sshPassword), callbackImpl);
                    break;
            }
        }

        ~InprocessTerminalProxy()
        {
            Release();
        }

        /// <summary>
        /// Clearing the reference makes every later command call take its not-connected fallback.
        /// </summary>
        protected void Release()
        {
            ServiceImpl = null;
        }

        /// <summary>
        /// Reports liveness without touching ServiceImpl, so it returns true even when no provider
        /// was built.
        /// </summary>
        public async Task<bool> Ping(CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(true);
        }

        public async Task<TerminalResultCode> Connect(ConnectionData connectionData, CommandOptions options, Message message, CancellationToken cancellationToken = default)
        {
            // The cast to a nullable code lets ?. yield null when ServiceImpl is missing, and ??
            // then supplies ServiceNotConnected; the other code-returning methods use the same
            // pattern.
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.Connect(connectionData, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<TerminalResultCode> Disconnect(CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.Disconnect(options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<TerminalResultCode> Shutdown(CommandOptions options, CancellationToken cancellationToken = default)
        {
            // Shutdown is static on TerminalServiceImpl, so the instance is only checked for null
            // and is not otherwise used.
            return await Task.FromResult(ServiceImpl != null ? TerminalServiceImpl.Shutdown(options) : TerminalResultCode.ServiceNotConnected);
        }

        public async Task<ScreenData> GetScreen(CommandOptions options, CancellationToken cancellationToken = default)
        {
            // Unlike the other methods, the fallback error here is NotConnected rather than
            // ServiceNotConnected.
            var result = ServiceImpl != null ? ServiceImpl.GetScreen(options) : new ScreenData() { Error = TerminalResultCode.NotConnected };
            return await Task.FromResult(result);
        }

        public async Task<Color> GetColorAtPosition(int row, int column, CommandOptions options, CancellationToken cancellationToken = default)
        {
            // Without a service the fallback is Color.Black, which a caller cannot tell apart from
            // a real black cell.
            var color = ServiceImpl != null ? ServiceImpl.GetColorAtPosition(row, column, options) : Color.Black;
            return await Task.FromResult(color);
        }

        public async Task<TerminalResultCode> MoveCursor(CursorPosition cursor, CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.MoveCursor(cursor, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<TerminalResultCode> SetField(TerminalField criteria, string text, CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.SetField(criteria, text, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<string> GetField(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default)
        {
            // Starts as the failure result with empty text and is overwritten only when a service
            // exists, so the JSON always carries both fields.
            TextWithResultCode result = new TextWithResultCode() { Text = string.Empty, ResultCode = TerminalResultCode.ServiceNotConnected };
            if (ServiceImpl != null)
            {
                string text;

                // The out text is stored as returned, whatever the result code says.
                result.ResultCode = ServiceImpl.GetField(criteria, options, out text);
                result.Text = text;
            }
            return await Task.FromResult(JsonConvert.SerializeObject(result));
        }

        public async Task<string> GetText(CommandOptions options, CancellationToken cancellationToken = default)
        {
            TextWithResultCode result = new TextWithResultCode() { Text = string.Empty, ResultCode = TerminalResultCode.ServiceNotConnected };
            if (ServiceImpl != null)
            {
                string text;

                result.ResultCode = ServiceImpl.GetText(options, out text);
                result.Text = text;
            }
            return await Task.FromResult(JsonConvert.SerializeObject(result));
        }

        public async Task<string> GetTextAtPosition(TerminalField criteria, int? length, CommandOptions options, CancellationToken cancellationToken = default)
        {
            TextWithResultCode result = new TextWithResultCode() { Text = string.Empty, ResultCode = TerminalResultCode.ServiceNotConnected };
            if (ServiceImpl != null)
            {
                string text;

                // length is passed through unchanged, including null.
                result.ResultCode = ServiceImpl.GetTextAtPosition(criteria, length, options, out text);
                result.Text = text;
            }
            return await Task.FromResult(JsonConvert.SerializeObject(result));
        }

        public async Task<TerminalResultCode> SendKeys(string keys, CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.SendKeys(keys, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<TerminalResultCode> SendControlKey(ControlKey key, CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.SendControlKey(key, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<TerminalResultCode> WaitText(TerminalField criteria, string text, bool matchCase, CommandOptions options, CancellationToken cancellationToken = default)
        {
            return await Task.FromResult((TerminalResultCode?)ServiceImpl?.WaitText(criteria, text, matchCase, options) ?? TerminalResultCode.ServiceNotConnected);
        }

        public async Task<string> GetScreenArea(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default)
        {
            TextWithResultCode result = new TextWithResultCode() { Text = string.Empty, ResultCode = TerminalResultCode.ServiceNotConnected };
            if (ServiceImpl != null)
            {
                string text;

                result.ResultCode = ServiceImpl.GetScreenArea(criteria, options, out text);
                result.Text = text;
            }
            return await Task.FromResult(JsonConvert.SerializeObject(result));
        }
    }
}
