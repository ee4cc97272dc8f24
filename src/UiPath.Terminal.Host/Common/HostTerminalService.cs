/*
 * Forwards each call to one InprocessTerminalProxy, which stays null until Connect. Until then,
 * each call answers at once with a fixed result. Calls that return a code or text report
 * ServiceNotConnected, and text comes as a JSON TextWithResultCode with empty text. GetScreen
 * reports NotConnected inside a ScreenData, and GetColorAtPosition answers black. Ping always
 * answers true, and Shutdown goes to TerminalServiceImpl whether or not a proxy exists.
 */
using System.Drawing;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.Host.Common
{
    /// <summary>
    /// The host's ITerminalService: the first Connect chooses the provider, as the in-process proxy
    /// does, with the calling client's callback, and later ones reuse it; the other calls answer
    /// through that proxy, and before Connect as it does without a provider.
    /// </summary>
    internal class HostTerminalService : ITerminalService
    {
        /// <summary>
        /// One completed task is shared by every call that returns a result code before Connect.
        /// </summary>
        private static readonly Task<TerminalResultCode> NotConnected = Task.FromResult(TerminalResultCode.ServiceNotConnected);
        /// <summary>
        /// The text calls return serialized JSON rather than an object, so the not-connected answer
        /// is serialized into the same TextWithResultCode shape, with an empty Text.
        /// </summary>
        private static readonly Task<string> NotConnectedText = Task.FromResult(JsonConvert.SerializeObject(new TextWithResultCode { Text = string.Empty, ResultCode = TerminalResultCode.ServiceNotConnected }));
        /// <summary>
        /// Null until the first Connect and never cleared afterwards, so after Disconnect the calls
        /// still go to the proxy rather than to the fixed answers.
        /// </summary>
        private InprocessTerminalProxy _proxy;

        public Task<bool> Ping(CancellationToken cancellationToken = default) => Task.FromResult(true);

        public Task<TerminalResultCode> Connect(ConnectionData connectionData, CommandOptions options, Message message, CancellationToken cancellationToken = default)
        {
            // Because of ??=, only the first Connect builds the proxy from its connectionData and
            // the calling client's callback. A later Connect, even from another client, reuses
            // that proxy, and its own connectionData reaches only the proxy's Connect.
            _proxy ??= new InprocessTerminalProxy(connectionData, message.GetCallback<ITerminalCallback>(ServiceConfig.WcfSendTimeout), null, null);
            return _proxy.Connect(connectionData, options, message, cancellationToken);
        }

        /// <summary>
        /// Each forwarding member follows this pattern: the null-conditional call yields null
        /// without a proxy, and ?? then substitutes the fixed answer.
        /// </summary>
        public Task<TerminalResultCode> Disconnect(CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.Disconnect(options, cancellationToken) ?? NotConnected;

        /// <summary>
        /// Ends the host's message loop whether or not a provider was chosen.
        /// </summary>
        public Task<TerminalResultCode> Shutdown(CommandOptions options, CancellationToken cancellationToken = default) => Task.FromResult(TerminalServiceImpl.Shutdown(options));

        /// <summary>
        /// Unlike the other calls, which report ServiceNotConnected, the answer here before Connect
        /// carries TerminalResultCode.NotConnected.
        /// </summary>
        public Task<ScreenData> GetScreen(CommandOptions options, CancellationToken cancellationToken = default) =>
            _proxy?.GetScreen(options, cancellationToken) ?? Task.FromResult(new ScreenData { Error = TerminalResultCode.NotConnected });

        public Task<TerminalResultCode> MoveCursor(CursorPosition cursor, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.MoveCursor(cursor, options, cancellationToken) ?? NotConnected;

        public Task<TerminalResultCode> SetField(TerminalField criteria, string text, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.SetField(criteria, text, options, cancellationToken) ?? NotConnected;

        public Task<string> GetField(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.GetField(criteria, options, cancellationToken) ?? NotConnectedText;

        public Task<string> GetText(CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.GetText(options, cancellationToken) ?? NotConnectedText;

        public Task<string> GetScreenArea(TerminalField criteria, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.GetScreenArea(criteria, options, cancellationToken) ?? NotConnectedText;

        public Task<TerminalResultCode> SendKeys(string keys, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.SendKeys(keys, options, cancellationToken) ?? NotConnected;

        public Task<TerminalResultCode> SendControlKey(ControlKey key, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.SendControlKey(key, options, cancellationToken) ?? NotConnected;

        public Task<TerminalResultCode> WaitText(TerminalField criteria, string text, bool matchCase, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.WaitText(criteria, text, matchCase, options, cancellationToken) ?? NotConnected;

        public Task<string> GetTextAtPosition(TerminalField criteria, int? length, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.GetTextAtPosition(criteria, length, options, cancellationToken) ?? NotConnectedText;

        /// <summary>
        /// Before Connect, this answers Color.Black rather than an error code.
        /// </summary>
        public Task<Color> GetColorAtPosition(int row, int column, CommandOptions options, CancellationToken cancellationToken = default) => _proxy?.GetColorAtPosition(row, column, options, cancellationToken) ?? Task.FromResult(Color.Black);
    }
}
