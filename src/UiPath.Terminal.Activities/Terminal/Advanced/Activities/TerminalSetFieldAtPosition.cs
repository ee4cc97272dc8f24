/*
 * Workflow activity that writes text into the terminal field at a row and column. GetAsyncWork
 * builds field criteria from the coordinates, reads text, options and delay on the workflow
 * thread, then a background task checks the connection, calls SetField, passes the code to
 * HandleError and sleeps for the delay.
 */
using System.Activities;
using System.Threading;
using System.Threading.Tasks;

using UiPath.Terminal.Activities;
using UiPath.Terminal.Activities.Properties;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Advanced.Activities
{
    [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.SetFieldAtPositionDisplayName))]
    public class TerminalSetFieldAtPosition : RawCoordinatesActivity<TerminalResultCode>
    {
        [LocalizedCategory(nameof(UiPath_Terminal_Activities.Input))]
        [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.TextDisplayName))]
        [RequiredArgument]
        public InArgument<string> Text { get; set; }

        public TerminalSetFieldAtPosition()
        {
        }

        public TerminalSetFieldAtPosition(TerminalField criteria, string text)
        {
            // Only the field's start position is kept; any end row or column in criteria is
            // dropped.
            Row = criteria.RowStart;
            Column = criteria.ColStart;
            Text = text;
            DisplayName = string.Format(UiPath_Terminal_Activities.ActivityNameFormat, UiPath_Terminal_Activities.SetFieldAtPosition, text);
        }

        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            var terminalConnection = GetTerminalConnectionFromContext(context);
            // Built from the Row and Column arguments through the base class, before the task
            // starts.
            var criteria = GetFieldCriteria(context);
            var text = Text.Get(context);
            var options = GetOptions(context);
            int delayMS = GetDelay(context);
            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(terminalConnection));
                
                // Same options and status handling as the key-sending activities, so errors
                // surface through HandleError identically.
                var result = terminalConnection.SetField(criteria, text, options);

                HandleError(result);
                
                Utils.Sleep(delayMS);
                return result;
            });
        }

        protected override void OutputResult(AsyncCodeActivityContext context, TerminalResultCode result)
        {
        }
    }
}
