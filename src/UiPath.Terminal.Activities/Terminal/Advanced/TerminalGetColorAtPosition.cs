/*
 * Activity that reads the color of a single screen cell. GetAsyncWork reads the connection,
 * criteria, options and delay from the context on the workflow thread. A thread-pool task then
 * checks the connection, queries the color, pauses for the delay and returns the color, which
 * OutputResult writes to TerminalColor.
 */
using System.Activities;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Activities;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Advanced
{
    using Properties = UiPath.Terminal.Activities.Properties;
    namespace Activities
    {
        [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.GetColorDisplayName))]
        public class TerminalGetColorAtPosition : RawCoordinatesActivity<Color>
        {
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Output))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.ColorDisplayName))]
            public OutArgument<Color> TerminalColor { get; set; }

            public TerminalGetColorAtPosition() { }

            /// <summary>
            /// Builds the activity from existing criteria. Only the start row and column are
            /// copied, and the display name comes from the class attribute.
            /// </summary>
            public TerminalGetColorAtPosition(TerminalField criteria)
            {
                Row = criteria.RowStart;
                Column = criteria.ColStart;

                DisplayName = GetType().DisplayName();
            }

            protected override Task<Color> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
            {
                // Every context value is captured here because the activity context is only valid
                // during this call, not inside the task.
                var terminalConnection = GetTerminalConnectionFromContext(context);
                var criteria = GetFieldCriteria(context);
                var options = GetOptions(context);
                var delayMS = GetDelay(context);

                return Task.Run(() =>
                {
                    // The connection check runs inside the task and goes through HandleError
                    // before the color query.
                    HandleError(CheckTerminalConnection(terminalConnection));

                    var returnCode = terminalConnection.GetColorAtPosition(criteria.RowStart, criteria.ColStart, options, out var color);
                    HandleError(returnCode);
                    // The pause comes after the query, so the task completes, and the color is
                    // returned, only once the delay has passed.
                    Utils.Sleep(delayMS);

                    return color;
                });
            }

            protected override void OutputResult(AsyncCodeActivityContext context, Color result)
            {
                TerminalColor.Set(context, result);
            }
        }
    }
}
