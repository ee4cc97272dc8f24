/*
 * Activity that moves the terminal cursor to a row and column. The position is built from the
 * arguments on the workflow thread. The task checks the connection, moves the cursor, pauses for
 * the delay and returns the result code. OutputResult is empty, so that code is not written to any
 * output.
 */
using System.Activities;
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
        [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.MoveCursorDisplayName))]
        public class TerminalMoveCursor : RawCoordinatesActivity<TerminalResultCode>
        {
            public TerminalMoveCursor() { }

            /// <summary>
            /// Builds the activity from an existing cursor position, copying its row and column and
            /// taking the display name from the class attribute.
            /// </summary>
            public TerminalMoveCursor(CursorPosition position)
            {
                Row = position.Row;
                Column = position.Column;

                DisplayName = GetType().DisplayName();
            }

            protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
            {
                var terminalConnection = GetTerminalConnectionFromContext(context);
                // A CursorPosition is built directly rather than through GetFieldCriteria, because
                // MoveCursor takes a position.
                var position = new CursorPosition(Row.Get(context), Column.Get(context));
                var options = GetOptions(context);
                var delayMS = GetDelay(context);

                return Task.Run(() =>
                {
                    HandleError(CheckTerminalConnection(terminalConnection));

                    var returnCode = terminalConnection.MoveCursor(position, options);
                    HandleError(returnCode);
                    Utils.Sleep(delayMS);

                    // The returned code is the same one already passed to HandleError.
                    return returnCode;
                });
            }

            /// <summary>
            /// Left empty because the activity exposes no output argument.
            /// </summary>
            protected override void OutputResult(AsyncCodeActivityContext context, TerminalResultCode result) { }
        }
    }
}
