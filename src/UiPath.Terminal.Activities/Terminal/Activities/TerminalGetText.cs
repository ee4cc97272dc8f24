/*
 * Captures the terminal screen text. Connection, options and delay are read from the context
 * first. A background task then checks the session, fetches the text, sleeps the delay and returns
 * the string that OutputResult stores in Text.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.GetTextDisplayName))]
    public class TerminalGetText : TerminalActivity<string>
    {
        [LocalizedCategoryAttribute("Output")]
        [LocalizedDisplayName(nameof(Resources.TextDisplayName))]
        public OutArgument<string> Text { get; set; }

        public TerminalGetText()
        {
            DisplayName = Extensions.DisplayName(GetType());
        }

        protected override Task<string> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            CommandOptions options = GetOptions(context);
            int delay = GetDelay(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                // A non-success code throws through HandleError before the result is returned, so
                // Text is set only on success.
                var resultCode = connection.GetText(options, out var result);
                HandleError(resultCode);
                Utils.Sleep(delay);
                return result;
            });
        }

        protected override void OutputResult(AsyncCodeActivityContext context, string result)
        {
            Text.Set(context, result);
        }
    }
}
