/*
 * Translates Reflection ReturnCode values into TerminalResultCode: Success, TimeExpired and
 * InvalidParameter map to counterparts, and every other code becomes GenericError.
 */
using Attachmate.Reflection;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Attachmate;

internal static class ReturnCodeExtension
{
    public static TerminalResultCode ToResultCode(this ReturnCode code)
    {
        return code switch
        {
            ReturnCode.Success => TerminalResultCode.Success,
            ReturnCode.TimeExpired => TerminalResultCode.TimeoutExpired,
            ReturnCode.InvalidParameter => TerminalResultCode.InvalidParameter,
            _ => TerminalResultCode.GenericError,
        };
    }
}
