/*
 * Opens a new terminal connection or adopts an existing one, then runs Body with it exposed under
 * SessionPropertyName so child activities can find it. BeginExecute reads the arguments and starts
 * the connection on a background task, recording provider and emulation in telemetry. EndExecute
 * schedules Body once that task succeeds. The completion, fault and cancel paths all go through
 * CloseTerminalConnection, which shuts the connection only when _keepConnectionAlive is false.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Statements;
using System.ComponentModel;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Shared.Activities;
using UiPath.Shared.Telemetry.Services;
using UiPath.Terminal.Activities.Telemetry;
using UiPath.Terminal.Helpers;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    [LocalizedDisplayName(nameof(Resources.TerminalSessionDisplayName))]
    public class TerminalSession : AsyncNativeActivity
    {
        /// <summary>
        /// Set on the background task in BeginExecute, passed to Body, and cleared by
        /// CloseTerminalConnection.
        /// </summary>
        private TerminalConnection _connection;

        /// <summary>
        /// Creates new connections from a connection string and SSH credentials; the parameterless
        /// constructor supplies a TerminalServiceProvider.
        /// </summary>
        private ITerminalServiceProvider _provider;

        [LocalizedCategory("Options")]
        [LocalizedDisplayName(nameof(Resources.TimeoutMSDisplayName))]
        public InArgument<int> TimeoutMS { get; set; }

        [LocalizedCategory("Options")]
        [LocalizedDisplayName(nameof(Resources.DelayMSDisplayName))]
        public InArgument<int> DelayMS { get; set; }

        [LocalizedCategory("Common")]
        [LocalizedDisplayName(nameof(Resources.ContinueOnErrorDisplayName))]
        public InArgument<bool> ContinueOnError { get; set; }

        [LocalizedCategory("NewSession")]
        [LocalizedDisplayName(nameof(Resources.ConnectionStringDisplayName))]
        public InArgument<string> ConnectionString { get; set; }

        [LocalizedCategory("NewSession")]
        [LocalizedDisplayName(nameof(Resources.OutputConnectionDisplayName))]
        [LocalizedDescription(nameof(Resources.OutputConnectionDescription))]
        public OutArgument<TerminalConnection> OutputConnection { get; set; }

        [LocalizedCategory("UseExistingConnection")]
        [LocalizedDisplayName(nameof(Resources.ExistingConnectionDisplayName))]
        [LocalizedDescription(nameof(Resources.ExistingConnectionDescription))]
        public InArgument<TerminalConnection> ExistingConnection { get; set; }

        /// <summary>
        /// Only matters for an existing connection: false keeps it open after the scope ends.
        /// </summary>
        [LocalizedCategory("UseExistingConnection")]
        [LocalizedDisplayName(nameof(Resources.CloseConnectionDisplayName))]
        public bool CloseConnection { get; set; }

        [LocalizedCategory("SSHConnection")]
        [LocalizedDisplayName(nameof(Resources.SSHUserIdDisplayName))]
        public InArgument<string> SSHUserName { get; set; }

        [LocalizedCategory("SSHConnection")]
        [LocalizedDisplayName(nameof(Resources.SSHPasswordDisplayName))]
        public InArgument<SecureString> SSHPassword { get; set; }

        /// <summary>
        /// Its delegate argument is named SessionPropertyName, which is how the data-context lookup
        /// in TerminalActivity finds the connection.
        /// </summary>
        [Browsable(false)]
        public ActivityAction<TerminalConnection> Body { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal ITelemetryOperationWrapper TelemetryOperation { get; private set; }

        internal static string SessionPropertyName
        {
            get { return "terminalSession"; }
        }

        protected int DefaultDelay { get { return Delays.Connect; } }

        protected int DefaultTimeout { get { return Timeouts.Connect; } }

        private bool _keepConnectionAlive = true;

        public TerminalSession() : this(new TerminalServiceProvider())
        {
        }

        /// <summary>
        /// CloseConnection defaults to true, and Body starts as an empty Sequence that receives the
        /// connection.
        /// </summary>
        public TerminalSession(ITerminalServiceProvider provider)
        {
            _provider = provider;
            CloseConnection = true;
            DelayMS = DefaultDelay;
            TimeoutMS = DefaultTimeout;
            Body = new ActivityAction<TerminalConnection>
            {
                Argument = new DelegateInArgument<TerminalConnection>(SessionPropertyName),
                Handler = new Sequence
                {
                    DisplayName = Resources.Do
                }
            };
        }

        /// <summary>
        /// Example: an unbound DelayMS uses the default, a bound -1 also uses the default, and 250
        /// stays 250.
        /// </summary>
        protected int GetSafeTimingValue(
            InArgument<int> property,
            NativeActivityContext context,
            int defaultValue)
        {
            int value = defaultValue;
            if (property.Expression != null)
            {
                value = property.Get(context);
            }
            if (value < 0)
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Argument reads and validation run synchronously, so their errors reach telemetry through
        /// the outer catch and are thrown by BeginExecute itself rather than by the task.
        /// </summary>
        protected override IAsyncResult BeginExecute(NativeActivityContext context, AsyncCallback callback, object state)
        {
            TelemetryOperation = RuntimeTelemetryService.CreateExecutionOperation(this, context);
            string connString;
            TerminalConnection existingConnection;
            string sshUser;
            SecureString secureText;
            int timeoutMS;
            int delayMS;

            try
            {
                connString = ConnectionString.Get(context);
                existingConnection = ExistingConnection.Get(context);
                timeoutMS = GetSafeTimingValue(TimeoutMS, context, DefaultTimeout);
                delayMS = GetSafeTimingValue(DelayMS, context, DefaultDelay);

                // At least one source is required, an existing connection or a non-empty
                // connection string; when both are given, the existing connection is used.
                if (existingConnection == null && string.IsNullOrEmpty(connString))
                {
                    throw new Exception(Resources.NoConnectionExeption);
                }

                sshUser = SSHUserName.Get(context);
                secureText = SSHPassword.Get(context);
                // A new connection stays alive only when it is output to the caller; an existing
                // one stays alive when CloseConnection is false. Example: an existing connection
                // with CloseConnection true gives false, so it is shut down at the end.
                _keepConnectionAlive = (existingConnection == null && OutputConnection.Expression != null)
                    || (existingConnection != null && !CloseConnection);
                
                // An existing connection must already be connected before Start is called on it
                // below.
                if (existingConnection != null && !existingConnection.Connected)
                {
                    throw new Exception(string.Format(Resources.ExistingDisconnectedException, existingConnection.GetType().Name));
                }

                Task<TerminalConnection> task = Task.Run(() =>
                {
                    try
                    {
                        _connection =
                            existingConnection ??
                            _provider.CreateConnection(connString, sshUser, secureText);

                        // Telemetry enrichment is best effort: a connection string that fails to
                        // parse leaves telemetry without custom data but does not stop the
                        // session.
                        try
                        {
                            var connData = ConnectionStringHelper.Deserialize(_connection.ConnectionString);
                            var telemetryData = new TerminalSessionTelemetryData()
                            {
                                TerminalProviderType = Enum.GetName(typeof(TerminalProviderType), connData.ProviderType),
                                TerminalEmulationName = Enum.GetName(typeof(TerminalType), connData.TerminalType)
                            };
                            TelemetryOperation?.SetCustomData(telemetryData);
                        }
                        catch { }

                        // A failed Start and a connection that is not ready within timeoutMS are
                        // separate errors, each with its own message.
                        bool ok = _connection.Start(
                            true,
                            new CommandOptions(timeoutMS),
                            false);
                        if (!ok)
                        {
                            throw new Exception(Resources.InitiateConnectionException);
                        }
                        if (!_connection.WaitConnected(timeoutMS))
                        {
                            throw new Exception(Resources.WaitConnectionException);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Shuts down the half-opened connection, unless it is kept alive, before
                        // the error propagates; a failing shutdown is reported, not thrown.
                        CloseTerminalConnection(true);
                        // Reports the inner exception when there is one, then rethrows so the task
                        // faults.
                        TelemetryOperation?.SendWithException(ex.InnerException ?? ex);
                        throw;
                    }

                    // The delay runs only after a successful connect, before Body is scheduled.
                    Utils.Sleep(delayMS);

                    return _connection;
                });


                var tcs = new TaskCompletionSource<TerminalConnection>(state);
                var cts = new CancellationTokenSource();
                CancellationToken.Set(context, cts);
                // Settles tcs from the connection task's outcome, with a requested cancellation
                // winning over a result, and then invokes the runtime callback.
                task.ContinueWith((Task<TerminalConnection> t) =>
                {
                    if (t.IsFaulted)
                    {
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
                return task;
            }
            catch (Exception ex)
            {
                // Failures before the task starts are reported here; failures inside the task are
                // reported by the task's own catch.
                TelemetryOperation?.SendWithException(ex);
                throw;
            }
        }

        /// <summary>
        /// A faulted connect rethrows its first inner error, and a cancel request marks the
        /// activity cancelled. A completed connect schedules Body with the connection and both
        /// callbacks, but only when Body has a handler.
        /// </summary>
        protected override void EndExecute(NativeActivityContext context, IAsyncResult result)
        {
            var task = (Task<TerminalConnection>)result;
            try
            {
                if (task.IsFaulted)
                {
                    TelemetryOperation?.SendWithException(task.Exception.InnerException);
                    throw task.Exception.InnerException;
                }
                else if (context.IsCancellationRequested)
                {
                    context.MarkCanceled();
                    TelemetryOperation?.Send();
                }
                else if (!context.IsCancellationRequested && task.IsCompleted &&
                    Body != null && Body.Handler != null)
                {
                    // Body runs as a child, and OnCompletedCallback or OnFaultedCallback then
                    // decides what happens to the connection.
                    context.ScheduleAction(Body, _connection, OnCompletedCallback, OnFaultedCallback);
                }
            }
            catch (OperationCanceledException ex)
            {
                context.MarkCanceled();
                TelemetryOperation?.SendWithException(ex);
            }
        }

        /// <summary>
        /// A new-session argument set together with ExistingConnection is an error. Having neither
        /// ConnectionString nor ExistingConnection stops the remaining checks. A literal connection
        /// string that names the UiPath provider is flagged.
        /// </summary>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            if (ConnectionString?.Expression != null
                || OutputConnection?.Expression != null)
            {
                if (ExistingConnection?.Expression != null)
                {
                    metadata.AddValidationError(Resources.OverloadGroupError);
                }
            }

            if (ConnectionString == null &&
                ExistingConnection == null)
            {
                metadata.AddValidationError(Resources.InvalidConnectionString);
                return;
            }

            // Only a literal string can be parsed at design time; expressions are skipped.
            if (ConnectionString?.Expression is Literal<string> connLiteral)
            {
                var connData = ConnectionStringHelper.Deserialize(connLiteral.Value);
                if (connData.ProviderType == TerminalProviderType.UiPath)
                {
                    metadata.AddValidationError(Resources.InternalProviderDeprecated);
                }
            }
        }

        /// <summary>
        /// The connection is output only when this scope created it and OutputConnection is bound,
        /// the same condition under which it was kept alive.
        /// </summary>
        private void OnCompletedCallback(NativeActivityContext context, ActivityInstance instance)
        {
            if (ExistingConnection.Get(context) == null && OutputConnection.Expression != null)
            {
                OutputConnection.Set(context, _connection);
            }
            CloseTerminalConnection(ContinueOnError.Get(context));
            TelemetryOperation?.Send();
        }

        /// <summary>
        /// Cancels the rest of Body and closes the connection. It then rethrows the child's
        /// exception, or, with ContinueOnError, marks the fault handled so the workflow goes on.
        /// </summary>
        private void OnFaultedCallback(
            NativeActivityFaultContext faultContext,
            Exception exception, ActivityInstance source)
        {
            faultContext.CancelChildren();
            CloseTerminalConnection(ContinueOnError.Get(faultContext));
            HandleException(exception, ContinueOnError.Get(faultContext));
            faultContext.HandleFault();
        }

        /// <summary>
        /// Always sends the exception to telemetry first, then rethrows unless continueOnError is
        /// true.
        /// </summary>
        private void HandleException(Exception ex, bool continueOnError)
        {
            TelemetryOperation?.SendWithException(ex);

            if (continueOnError)
            {
                return;
            }

            throw ex;
        }

        /// <summary>
        /// Passing false means a shutdown error during cancellation is rethrown after being
        /// reported.
        /// </summary>
        protected override void Cancel(NativeActivityContext context)
        {
            base.Cancel(context);
            CloseTerminalConnection(false);
        }

        /// <summary>
        /// A kept-alive connection is only released from the field, not shut down. The finally
        /// block leaves _connection null in every case, so a second call does nothing.
        /// </summary>
        private void CloseTerminalConnection(bool continueOnError)
        {
            try
            {
                if (!_keepConnectionAlive)
                {
                    _connection?.Shutdown();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, continueOnError);
            }
            finally
            {
                _connection = null;
            }
        }
    }
}
