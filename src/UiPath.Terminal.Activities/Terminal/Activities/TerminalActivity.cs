/*
 * Runs each terminal command as a background task while the workflow waits. A subclass builds the
 * task in GetAsyncWork. BeginExecute copies that task's outcome onto a TaskCompletionSource task
 * returned to the runtime. EndExecute then rethrows a fault, marks a cancellation or passes the
 * value to OutputResult. The connection comes from the data context property that
 * TerminalSession's Body exposes, and timeout, delay and wait mode come from arguments with
 * defaults a subclass can override.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Shared.Activities;
using UiPath.Shared.Telemetry.Services;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    public abstract class TerminalActivity<T> : BaseTerminalActivity
    {
        [LocalizedCategoryAttribute("Options")]
        [LocalizedDisplayName(nameof(Resources.DelayMSDisplayName))]
        public InArgument<int> DelayMS { get; set; }

        [LocalizedCategoryAttribute("Options")]
        [LocalizedDisplayName(nameof(Resources.TimeoutMSDisplayName))]
        public InArgument<int> TimeoutMS { get; set; }

        [LocalizedCategoryAttribute("Options")]
        [LocalizedDisplayName(nameof(Resources.WaitTypeDisplayName))]
        public WaitMode WaitType { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal ITelemetryOperationWrapper TelemetryOperation { get; private set; }

        protected abstract Task<T> GetAsyncWork(AsyncCodeActivityContext context, CancellationToken cancelToken);

        protected abstract void OutputResult(AsyncCodeActivityContext context, T result);

        protected virtual int DefaultDelay { get { return Delays.Default; } }

        protected virtual int DefaultTimeout { get { return Timeouts.Default; } }

        protected WaitMode DefaultWait { get { return WaitMode.READY; } }

        /// <summary>
        /// DefaultDelay and DefaultTimeout are virtual, so a subclass override already applies
        /// here; the ints become literal arguments that GetOptions and GetDelay read at run time.
        /// </summary>
        protected TerminalActivity()
        {
            this.DelayMS = DefaultDelay;
            this.TimeoutMS = DefaultTimeout;
            this.WaitType = DefaultWait;

            DisplayName = Extensions.DisplayName(GetType());
        }

        /// <summary>
        /// An unbound TimeoutMS falls back to DefaultTimeout; unlike GetDelay, a bound negative
        /// value is passed on unchanged.
        /// </summary>
        protected CommandOptions GetOptions(AsyncCodeActivityContext context)
        {
            int timeout = DefaultTimeout;
            if (this.TimeoutMS.Expression != null)
                timeout = this.TimeoutMS.Get(context);
            return new CommandOptions(this.WaitType, timeout);
        }

        public CommandOptions GetOptions()
        {
            return new CommandOptions(DefaultWait, DefaultTimeout);
        }

        /// <summary>
        /// Example: DelayMS bound to -5 yields DefaultDelay, while 0 or 300 is kept as given.
        /// </summary>
        protected int GetDelay(AsyncCodeActivityContext context)
        {
            int delay = DefaultDelay;
            if (this.DelayMS.Expression != null)
            {
                delay = this.DelayMS.Get(context);
                if (delay < 0)
                    delay = DefaultDelay;
            }
            return delay;
        }

        /// <summary>
        /// Null or disconnected connections map to SessionNotFound, which HandleError turns into an
        /// exception inside the task.
        /// </summary>
        protected TerminalResultCode CheckTerminalConnection(TerminalConnection connection)
        {
            if (connection == null || !connection.Connected)
                return TerminalResultCode.SessionNotFound;
            return TerminalResultCode.Success;
        }

        /// <summary>
        /// Each run creates a fresh telemetry operation and cancellation source; the token goes to
        /// GetAsyncWork and the source is kept in UserState for Cancel.
        /// </summary>
        protected override IAsyncResult BeginExecute(AsyncCodeActivityContext context, AsyncCallback callback, object state)
        {
            TelemetryOperation = RuntimeTelemetryService.CreateExecutionOperation(this, context);
            var tcs = new TaskCompletionSource<T>(state);
            var cts = new CancellationTokenSource();
            context.UserState = cts;
            // The continuation copies the work task's outcome onto tcs, and a requested
            // cancellation wins over a result that arrived anyway; the callback runs only after
            // tcs is settled, so EndExecute sees the final state.
            GetAsyncWork(context, cts.Token).ContinueWith((Task<T> t) =>
            {
                if (t.IsFaulted)
                {
                    // Passing the inner exceptions unwraps the aggregate one level, so
                    // EndExecute's InnerException is the first original error.
                    tcs.TrySetException(t.Exception.InnerExceptions);
                }
                else if (t.IsCanceled || cts.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                }
                else
                {
                    tcs.TrySetResult(t.Result);
                }

                if (callback != null)
                    callback(tcs.Task);
            });
            return tcs.Task;
        }

        protected override void EndExecute(AsyncCodeActivityContext context, IAsyncResult result)
        {
            var task = (Task<T>)result;
            try
            {
                if (task.IsFaulted)
                {
                    TelemetryOperation?.SendWithException(task.Exception.InnerException);
                    throw task.Exception.InnerException;
                }
                else if (task.IsCanceled || context.IsCancellationRequested)
                {
                    // Reached both for a cancelled task and for a runtime cancel request that came
                    // after the work finished.
                    context.MarkCanceled();
                }
                else
                {
                    OutputResult(context, task.Result);
                    TelemetryOperation?.Send();
                }
            }
            catch (OperationCanceledException)
            {
                // Catches an OperationCanceledException rethrown from the faulted branch or raised
                // by OutputResult, and treats it as cancellation instead of failure.
                context.MarkCanceled();
            }
        }

        /// <summary>
        /// Looks up the property named SessionPropertyName, which TerminalSession's Body argument
        /// provides; outside such a scope, or on any lookup error, the result is null and
        /// CheckTerminalConnection later reports SessionNotFound.
        /// </summary>
        protected TerminalConnection GetTerminalConnectionFromContext(AsyncCodeActivityContext context)
        {
            try
            {
                var session = context.DataContext
                    .GetProperties()[TerminalSession.SessionPropertyName];
                if (session != null)
                {
                    return session.GetValue(context.DataContext)
                        as TerminalConnection;
                }
            }
            catch
            {
            }
            return null;
        }

        protected override void Cancel(AsyncCodeActivityContext context)
        {
            ((CancellationTokenSource)context.UserState).Cancel();
        }

        protected void HandleError(TerminalResultCode error)
        {
            // Every non-success code becomes a generic exception; EndExecute reports it to
            // telemetry.
            if (error != TerminalResultCode.Success)
            {
                throw new Exception(String.Format(Resources.TerminalErrorException, error));
            }
        }
    }
}
