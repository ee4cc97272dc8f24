/*
 * Two activities wait for text: one in a field chosen by the inherited criteria, and one that
 * passes null criteria to WaitText. Both read their arguments on the workflow thread and call
 * WaitText on a background task, using the wait-specific default timeout. A Timeout code becomes
 * an exception naming the text, and other failure codes are raised through HandleError. After that
 * the delay is slept, and neither activity sets any output.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Statements;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.WaitFieldTextDisplayName))]
    public class TerminalWaitFieldText : HumanCriteriaActivity<TerminalResultCode>
    {
        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.TextDisplayName))]
        [RequiredArgument]
        public InArgument<string> Text { get; set; }

        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.MatchCaseDisplayName))]
        public InArgument<bool> MatchCase { get; set; }

        /// <summary>
        /// Through the base constructor this also seeds TimeoutMS, so unbound activities wait with
        /// the wait timeout.
        /// </summary>
        protected override int DefaultTimeout { get { return Timeouts.Wait; } }

        public TerminalWaitFieldText()
        {
        }

        /// <summary>
        /// Copies the given criteria and literals; the display name embeds the awaited text.
        /// </summary>
        public TerminalWaitFieldText(TerminalField criteria, string text, bool matchCase)
        {
            this.LabeledBy = criteria.LabeledBy;
            this.FollowedBy = criteria.FollowedBy;
            this.Index = criteria.Index;
            Text = text;
            MatchCase = matchCase;
            DisplayName = string.Format(Resources.ActivityNameFormat, Resources.WaitFieldText, text);
        }

        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            TerminalField criteria = GetFieldCriteria(context);
            string text = Text.Get(context);
            bool matchCase = MatchCase.Get(context);
            CommandOptions options = GetOptions(context);
            int delay = GetDelay(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                var result = connection.WaitText(criteria, text, matchCase, options);
                // Timeout gets its own message naming the awaited text; the generic HandleError
                // path would report only the code.
                if(result == TerminalResultCode.Timeout)
                {
                    throw new Exception(String.Format(Resources.TerminalWaitTimeoutException, text));
                }
                HandleError(result);
                Utils.Sleep(delay);
                // Reached only on Success; the code is returned just to complete the shared
                // pipeline, since OutputResult ignores it.
                return result;
            });
        }

        protected override void OutputResult(AsyncCodeActivityContext context, TerminalResultCode result)
        {
        }
    }

    [LocalizedDisplayName(nameof(Resources.WaitScreenTextDisplayName))]
    public class TerminalWaitScreenText : TerminalActivity<TerminalResultCode>
    {
        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.TextDisplayName))]
        [RequiredArgument]
        public InArgument<string> Text { get; set; }

        [LocalizedCategoryAttribute("Input")]
        [LocalizedDisplayName(nameof(Resources.MatchCaseDisplayName))]
        public InArgument<bool> MatchCase { get; set; }

        /// <summary>
        /// Same wait-specific default as the field variant, also applied to TimeoutMS at
        /// construction.
        /// </summary>
        protected override int DefaultTimeout { get { return Timeouts.Wait; } }

        public TerminalWaitScreenText()
        {
        }

        public TerminalWaitScreenText(string text, bool matchCase)
        {
            Text = text;
            MatchCase = matchCase;
            DisplayName = string.Format(Resources.ActivityNameFormat, Resources.WaitScreenText, text);
        }


        protected override Task<TerminalResultCode> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken)
        {
            TerminalConnection connection = GetTerminalConnectionFromContext(context);
            string text = Text.Get(context);
            bool matchCase = MatchCase.Get(context);
            CommandOptions options = GetOptions(context);
            int delay = GetDelay(context);

            return Task.Run(() =>
            {
                HandleError(CheckTerminalConnection(connection));
                var result = connection.WaitText(null, text, matchCase, options);
                // As in the field variant, a timeout throws with the awaited text rather than a
                // bare code.
                if (result == TerminalResultCode.Timeout)
                {
                    throw new Exception(String.Format(Resources.TerminalWaitTimeoutException, text));
                }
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
