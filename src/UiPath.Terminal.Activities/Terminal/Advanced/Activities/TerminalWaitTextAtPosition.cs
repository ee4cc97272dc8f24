/*
 * Workflow activity that waits until given text appears at a terminal row and column. It builds
 * field criteria from the coordinates, reads text, case option, options and delay on the workflow
 * thread, then a background task checks the connection and calls WaitText. A Timeout result
 * becomes an exception carrying the text; other codes go to HandleError, and the delay applies
 * only after a successful wait.
 */
using System;
using System.Activities;
using System.Threading;
using System.Threading.Tasks;

using UiPath.Terminal.Activities;
using UiPath.Terminal.Activities.Properties;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Advanced.Activities
{
    [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.WaitTextAtPositionDisplayName))]
    public class TerminalWaitTextAtPosition : RawCoordinatesActivity<TerminalResultCode>
    {
        [LocalizedCategory(nameof(UiPath_Terminal_Activities.Input))]
        [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.TextDisplayName))]
        [RequiredArgument]
        public InArgument<string> Text { get; set; }

        [LocalizedCategory(nameof(UiPath_Terminal_Activities.Input))]
        [LocalizedDisplayName(nameof(UiPath_Terminal_Activities.MatchCaseDisplayName))]
        public InArgument<bool> MatchCase { get; set; }

        /// <summary>
        /// Overrides the base default with the wait timeout, since this activity blocks until text
        /// appears.
        /// </summary>
        protected override int DefaultTimeout => Timeouts.Wait;

        public TerminalWaitTextAtPosition()
        {
        }

        public TerminalWaitTextAtPosition(TerminalField criteria, string text, bool matchCase)
        {
            // Only the start row and column of criteria are used.
            Row = criteria.RowStart;
            Column = criteria.ColStart;
            Text = text;
            MatchCase = matchCase;
            DisplayName = string.Format(UiPath_Terminal_Activities.ActivityNameFormat, UiPath_Terminal_Activities.WaitTextAtPosition, text);
        }

        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            var terminalConnection = GetTerminalConnectionFromContext(context);
            var criteria = GetFieldCriteria(context);
            var text = Text.Get(context);
            var matchCase = MatchCase.Get(context);
            var options = GetOptions(context);
            int delayMS = GetDelay(context);
            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(terminalConnection));
                
                // Blocks the background task, not the workflow thread, for the duration of the
                // wait.
                var result = terminalConnection.WaitText(criteria, text, matchCase, options);
                
                // Checked before HandleError, so a timeout fails with the message naming the
                // awaited text and the delay is skipped.
                if (result == TerminalResultCode.Timeout)
                {
                    // Throws an exception for the 'Try Catch' activity to catch
                    throw new Exception(string.Format(UiPath_Terminal_Activities.TerminalWaitTimeoutException, text));
                }
                
                // Reached for every code except Timeout.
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
