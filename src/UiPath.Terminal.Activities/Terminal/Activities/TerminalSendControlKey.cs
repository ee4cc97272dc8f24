/*
 * Sends one control key to the session's terminal and then sleeps the configured delay. The result
 * code is returned only to complete the shared pipeline, since OutputResult sets nothing.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.SendControlKeyDisplayName))]
    public class TerminalSendControlKey : TerminalActivity<TerminalResultCode>
    {
        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.KeyDisplayName))]
        public ControlKey Key { get; set; }

        public TerminalSendControlKey()
        {
        }

        /// <summary>
        /// Key is a plain property, not an argument, so it is fixed at design time and read
        /// directly inside the task.
        /// </summary>
        public TerminalSendControlKey(ControlKey key)
        {
            Key = key;
            DisplayName = Extensions.DisplayName(GetType());
        }

        /// <summary>
        /// Replaces the general default delay with the control-key one; through the base
        /// constructor it also seeds DelayMS.
        /// </summary>
        protected override int DefaultDelay
        {
            get
            {
                return Delays.SendControlKey;
            }
        }

        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            CommandOptions options = GetOptions(context);
            int delay = GetDelay(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                // Any code other than Success becomes an exception in HandleError.
                var result = connection.SendControlKey(Key, options);
                HandleError(result);
                Utils.Sleep(delay);

                return result;
            });
        }

        protected override void OutputResult(AsyncCodeActivityContext context, TerminalResultCode result)
        {
        }
    }
}
