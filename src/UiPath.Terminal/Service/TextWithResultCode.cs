/*
 * Carries read text with its result code, serialized to JSON by the proxy.
 */
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Service
{
    public class TextWithResultCode
    {
        public string Text { get; set; }
        public TerminalResultCode ResultCode { get; set; }
    }
}
