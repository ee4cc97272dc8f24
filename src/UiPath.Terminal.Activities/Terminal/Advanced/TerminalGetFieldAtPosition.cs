/*
 * Activity that returns the field at a given row and column. The connection, position-only
 * criteria, options and delay are read on the workflow thread. A background task checks the
 * connection, asks for the field, pauses for the delay and returns the text, which OutputResult
 * stores in Text.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Activities;
using UiPath.Terminal.Data;

namespace UiPath.Terminal.Advanced
{
    using Properties = UiPath.Terminal.Activities.Properties;
    namespace Activities
    {
        [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.GetFieldAtPositionDisplayName))]
        public class TerminalGetFieldAtPosition : RawCoordinatesActivity<string>
        {
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Output))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.TextDisplayName))]
            public OutArgument<string> Text { get; set; }

            public TerminalGetFieldAtPosition() { }

            /// <summary>
            /// Builds the activity from existing criteria, copying only the start row and column
            /// and taking the display name from the class attribute.
            /// </summary>
            public TerminalGetFieldAtPosition(TerminalField criteria)
            {
                Row = criteria.RowStart;
                Column = criteria.ColStart;

                DisplayName = GetType().DisplayName();
            }

            protected override Task<string> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
            {
                // These values are captured before Task.Run because the context cannot be used
                // once the task is running.
                var terminalConnection = GetTerminalConnectionFromContext(context);
                var criteria = GetFieldCriteria(context);
                var options = GetOptions(context);
                var delayMS = GetDelay(context);

                return Task.Run(() =>
                {
                    HandleError(CheckTerminalConnection(terminalConnection));

                    // GetField receives the whole criteria object, in which GetFieldCriteria has
                    // cleared label, follower and index.
                    var returnCode = terminalConnection.GetField(criteria, options, out var field);
                    HandleError(returnCode);
                    // The pause runs after the field has been read and before the task returns it.
                    Utils.Sleep(delayMS);

                    return field;
                });
            }

            protected override void OutputResult(AsyncCodeActivityContext context, string result)
            {
                Text.Set(context, result);
            }
        }
    }
}
