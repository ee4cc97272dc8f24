/*
 * Workflow activity that sends a key string to a terminal connection. GetAsyncWork reads the
 * connection, keys, options and delay from the context, then a background task checks the
 * connection, sends the keys, passes both codes to HandleError and calls Utils.Sleep with the
 * delay before returning the code.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;

using UiPath.Terminal.Activities;
using UiPath.Terminal.Activities.Properties;

namespace UiPath.Terminal.Advanced.Activities
{
    [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.SendKeysDisplayName))]
    public class TerminalSendKeys : TerminalActivity<Enums.TerminalResultCode>
    {
        [LocalizedCategory(nameof(UiPath_Terminal_Activities.Input))]
        [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.KeysDisplayName))]
        [RequiredArgument]
        public InArgument<string> Keys { get; set; }

        public TerminalSendKeys()
        {
        }

        public TerminalSendKeys(string keys)
        {
            Keys = keys;
            // The display name includes the keys, so each designer instance shows what it sends.
            DisplayName = string.Format(UiPath_Terminal_Activities.ActivityNameFormat, UiPath_Terminal_Activities.SendKeys, keys);
        }

        protected override Task<Enums.TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            // Every argument is read here because the activity context is only usable during this
            // call, not inside the task.
            var terminalConnection = GetTerminalConnectionFromContext(context);
            var keys = Keys.Get(context);
            var options = GetOptions(context);
            int delayMS = GetDelay(context);
            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(terminalConnection));
                
                var result = terminalConnection.SendKeys(keys, options);
                
                HandleError(result);
                
                Utils.Sleep(delayMS);
                return result;
            });
        }
        /// <summary>
        /// Empty, so the result code is never written to an output argument.
        /// </summary>
        protected override void OutputResult(AsyncCodeActivityContext context, Enums.TerminalResultCode result)
        {
        }
    }
}
