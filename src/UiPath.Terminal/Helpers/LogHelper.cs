/*
 * Logs an error with the given message and the code, only when a ReturnCode or TerminalResultCode
 * is not Success; success is silent.
 */
using UiPath.Terminal.Generic.EHLLApi;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Helpers
{
    public class LogHelper
  {
      public static void CheckError(ReturnCode code, string message)
    {
          if (code != ReturnCode.Success)
              Log.Instance.Error("{0} : {1}", message, code);
      }

      public static void CheckError(TerminalResultCode code, string message)
    {
          if (code != TerminalResultCode.Success)
              Log.Instance.Error("{0} : {1}", message, code);
      }
  }
}
