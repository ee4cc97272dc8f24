/*
 * Activity that returns the text inside a rectangular screen area. The area runs from a start row
 * and column to an end row and column. It reuses the base start-position criteria and adds the two
 * required end coordinates before the task starts. The task checks the connection, reads the area,
 * pauses for the delay and returns the text, which OutputResult writes to Text.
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
        [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.GetScreenAreaDisplayName))]
        public class TerminalGetScreenArea : RawCoordinatesActivity<string>
        {
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Output))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.TextDisplayName))]
            public OutArgument<string> Text { get; set; }

            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Position))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.EndRowDisplayName))]
            [RequiredArgument]
            public InArgument<int> EndRow { get; set; }

            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Position))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.EndColumnDisplayName))]
            [RequiredArgument]
            public InArgument<int> EndColumn { get; set; }

            public TerminalGetScreenArea() { }

            /// <summary>
            /// Copies all four corners from existing criteria. For example, RowStart 2, ColStart 1,
            /// RowEnd 5 and ColEnd 80 become Row, Column, EndRow and EndColumn.
            /// </summary>
            public TerminalGetScreenArea(TerminalField criteria)
            {
                Row = criteria.RowStart;
                Column = criteria.ColStart;
                EndRow = criteria.RowEnd;
                EndColumn = criteria.ColEnd;

                DisplayName = GetType().DisplayName();
            }

            protected override Task<string> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
            {
                var terminalConnection = GetTerminalConnectionFromContext(context);
                var criteria = GetFieldCriteria(context);
                // The base criteria hold only a start point, so the end coordinates are added here
                // while the context is still valid on the workflow thread.
                criteria.RowEnd = EndRow.Get(context);
                criteria.ColEnd = EndColumn.Get(context);
                var options = GetOptions(context);
                var delayMS = GetDelay(context);

                return Task.Run(() =>
                {
                    HandleError(CheckTerminalConnection(terminalConnection));

                    // The completed start-and-end criteria go to GetScreenArea, which fills
                    // screenText.
                    var returnCode = terminalConnection.GetScreenArea(criteria, options, out var screenText);
                    HandleError(returnCode);
                    // The pause follows the read, so the text is returned only after the delay.
                    Utils.Sleep(delayMS);

                    return screenText;
                });
            }

            protected override void OutputResult(AsyncCodeActivityContext context, string result)
            {
                Text.Set(context, result);
            }
        }
    }
}
