/*
 * Reads the text of one terminal field chosen by the inherited field criteria. Criteria,
 * connection, delay and options are read from the context on the workflow thread. A background
 * task then checks the connection, fetches the field, raises on a failure code, sleeps the delay
 * and returns the text that OutputResult assigns to Text.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.GetFieldDisplayName))]
    public class TerminalGetField : HumanCriteriaActivity<string>
    {
        [LocalizedCategory("Output")]
        [LocalizedDisplayName(nameof(Resources.TextDisplayName))]
        public OutArgument<string> Text { get; set; }

        public TerminalGetField()
        {
        }

        /// <summary>
        /// Copies the given criteria's LabeledBy, FollowedBy and Index into this activity's
        /// properties.
        /// </summary>
        public TerminalGetField(TerminalField criteria)
        {
            this.LabeledBy = criteria.LabeledBy;
            this.FollowedBy = criteria.FollowedBy;
            this.Index = criteria.Index;
            DisplayName = Extensions.DisplayName(GetType());
        }

        /// <summary>
        /// All context values are read before Task.Run, so the background task touches no activity
        /// context.
        /// </summary>
        protected override Task<string> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            TerminalField criteria = GetFieldCriteria(context);
            int delay = GetDelay(context);
            CommandOptions options = GetOptions(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                var resultCode = connection.GetField(criteria, options, out var result);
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
