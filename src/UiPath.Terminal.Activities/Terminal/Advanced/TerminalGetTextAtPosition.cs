/*
 * Activity that reads text starting at a row and column, with an optional length. The arguments,
 * including whether a length is bound, are resolved on the workflow thread. A background task
 * checks the connection, calls GetTextAtPosition, pauses for the delay and returns the text, which
 * OutputResult writes to Text.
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
        [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.GetTextAtPositionDisplayName))]
        public class TerminalGetTextAtPosition : RawCoordinatesActivity<string>
        {
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Output))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.TextDisplayName))]
            public OutArgument<string> Text { get; set; }

            /// <summary>
            /// Optional, unlike Row and Column; when it is left unbound, a null length is passed to
            /// the connection.
            /// </summary>
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Position))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.LengthDisplayName))]
            public InArgument<int> Length { get; set; }

            public TerminalGetTextAtPosition() { }

            /// <summary>
            /// Builds the activity from existing criteria, with an optional length.
            /// </summary>
            public TerminalGetTextAtPosition(TerminalField criteria, int? length = null)
            {
                Row = criteria.RowStart;
                Column = criteria.ColStart;
                // A null length leaves Length unset rather than binding a value, which keeps it
                // optional.
                Length = length.HasValue ? new InArgument<int>(length.Value) : null;

                DisplayName = GetType().DisplayName();
            }

            protected override Task<string> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
            {
                var terminalConnection = GetTerminalConnectionFromContext(context);
                var criteria = GetFieldCriteria(context);
                var options = GetOptions(context);
                var delayMS = GetDelay(context);
                // Length is read only when an expression is bound; otherwise null is passed. For
                // example, a bound Length of 10 passes 10, and no binding passes null.
                int? length = Length.Expression != null ? Length.Get(context) : null;

                return Task.Run(() =>
                {
                    HandleError(CheckTerminalConnection(terminalConnection));

                    // Text reading is done by the connection, which receives the position-only
                    // criteria and the nullable length.
                    var returnCode = terminalConnection.GetTextAtPosition(criteria, length, options, out var textAtPosition);
                    HandleError(returnCode);
                    Utils.Sleep(delayMS);

                    return textAtPosition;
                });
            }

            /// <summary>
            /// Copies the text from the task into the Text output.
            /// </summary>
            protected override void OutputResult(AsyncCodeActivityContext context, string result)
            {
                Text.Set(context, result);
            }
        }
    }
}
