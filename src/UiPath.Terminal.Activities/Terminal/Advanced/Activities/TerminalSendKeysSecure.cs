/*
 * Workflow activity that types a SecureString into a terminal connection. Its flow matches the
 * plain send-keys activity: context values are read first, then a background task checks the
 * connection, sends the text, passes the code to HandleError and sleeps for the delay. Only the
 * SendKeys call sees the decrypted text, through an unmanaged buffer that is zeroed afterwards.
 */
using System;
using System.Activities;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

using UiPath.Terminal.Activities;
using UiPath.Terminal.Activities.Properties;

namespace UiPath.Terminal.Advanced.Activities
{
    [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.SendKeysSecureDisplayName))]
    public class TerminalSendKeysSecure : TerminalActivity<Enums.TerminalResultCode>
    {
        [LocalizedCategory(nameof(UiPath_Terminal_Activities.Input))]
        [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.SecureTextDisplayName))]
        [RequiredArgument]
        public InArgument<SecureString> SecureText { get; set; }

        public TerminalSendKeysSecure()
        {
        }

        protected override Task<Enums.TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            var terminalConnection = GetTerminalConnectionFromContext(context);
            // Read on the workflow thread; a null SecureString makes
            // SecureStringToGlobalAllocUnicode throw ArgumentNullException inside the try.
            var secureText = SecureText.Get(context);
            var options = GetOptions(context);
            int delayMS = GetDelay(context);
            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(terminalConnection));
                
                // Starts at the enum default, which is what reaches HandleError only if no
                // exception left the try block.
                var result = default(Enums.TerminalResultCode);
                
                IntPtr textPointer = IntPtr.Zero;
                try
                {
                    // Copies the decrypted characters into an unmanaged buffer that the finally
                    // block must release.
                    textPointer = Marshal.SecureStringToGlobalAllocUnicode(secureText);
                    result = terminalConnection.SendKeys(Marshal.PtrToStringUni(textPointer), options);
                }
                finally
                {
                    // Runs even when SendKeys throws, so the plain-text buffer is always wiped; on
                    // an early failure textPointer is still IntPtr.Zero.
                    Marshal.ZeroFreeGlobalAllocUnicode(textPointer);
                }

                HandleError(result);
                
                Utils.Sleep(delayMS);
                return result;
            });
        }
        /// <summary>
        /// Empty, so the result code never reaches an output argument.
        /// </summary>
        protected override void OutputResult(AsyncCodeActivityContext context, Enums.TerminalResultCode result)
        {
        }
    }
}
