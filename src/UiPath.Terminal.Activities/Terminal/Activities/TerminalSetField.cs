/*
 * Writes text into a terminal field chosen by the inherited field criteria and produces no output.
 * Criteria, text, options and delay are read from the context first. A background task then
 * verifies the connection, sets the field, raises on a failure code and sleeps the delay.
 */
using System;
using System.Activities;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.SetFieldDisplayName))]
    public class TerminalSetField : HumanCriteriaActivity<TerminalResultCode>
    {
        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.TextDisplayName))]
        [RequiredArgument]
        public InArgument<string> Text { get; set; }

        public TerminalSetField()
        {
        }

        /// <summary>
        /// Copies the given criteria and the literal text, and builds the display name from that
        /// text.
        /// </summary>
        public TerminalSetField(TerminalField criteria, string text)
        {
            this.LabeledBy = criteria.LabeledBy;
            this.FollowedBy = criteria.FollowedBy;
            this.Index = criteria.Index;
            Text = text;

            DisplayName = string.Format(Resources.ActivityNameFormat, Resources.SetField, text);
        }

        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            TerminalField criteria = GetFieldCriteria(context);
            string text = Text.Get(context);
            CommandOptions options = GetOptions(context);
            int delay = GetDelay(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                // By the time the task ends the code is Success, because HandleError throws on
                // anything else.
                var result = connection.SetField(criteria, text, options);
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
