/*
 * Wraps a terminal session behind one blocking API. Start either creates an in-process proxy or
 * launches a 32-bit and a 64-bit host process and waits for each to signal readiness. Connect then
 * tries both hosts and keeps the one that reaches the mainframe, ending the other. Later commands
 * go through _service and are guarded by Connected, which depends on the status that the
 * ConnectionChanged callback stores. Most commands run through Utils.RunWithTimeoutAsync, and the
 * text commands unpack a JSON TextWithResultCode reply. The ITerminalCallback methods relay host
 * notifications to the public events, and Shutdown disconnects, shuts the service down and ends
 * any host processes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;

namespace UiPath.Terminal
{
    /// <summary>
    /// Acts as its own ITerminalCallback: each proxy it creates receives this instance, so host
    /// notifications come back into the callback methods below.
    /// </summary>
    public class TerminalConnection : ITerminalCallback, IDisposable
    {
        /// <summary>
        /// The backend in use. It is null until Start creates an in-process proxy or Connect adopts
        /// a host proxy, and Shutdown sets it back to null.
        /// </summary>
        private ITerminalService _service;
        /// <summary>
        /// Created by Start in host mode. After a successful Connect one of these two becomes
        /// _service, and the other host is shut down and its process ended.
        /// </summary>
        private ITerminalService _hostServiceX86;
        private ITerminalService _hostServiceX64;

        /// <summary>
        /// Process ids of the launched hosts; 0 means there is nothing to end, and EndProcessId
        /// only acts on positive ids.
        /// </summary>
        private int _processIdX86 = 0;
        private int _processIdX64 = 0;
        /// <summary>
        /// Set by Shutdown so that Dispose does not run the teardown a second time.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Written only by ConnectionChanged. Connected and Disconnect read it, so commands return
        /// ServiceNotConnected until a backend reports Connected.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.Disconnected;

        /// <summary>
        /// Only the string constructor sets this, and Start and Connect both read it, so those
        /// calls need an instance built from a connection string.
        /// </summary>
        private readonly ConnectionData _connectionData = null;

        private string _sshUser;
        /// <summary>
        /// The SSH credentials are handed only to the in-process proxy; host proxies never receive
        /// them.
        /// </summary>
        private SecureString _sshPassword;

        public event ScreenChangedEventHandler TerminalScreenChanged;
        public event FieldChangedEventHandler TerminalFieldChanged;
        public event CursorChangedEventHandler TerminalCursorChanged;
        public event ConnectionChangedEventHandler TerminalConnectionChanged;
        public event TerminalErrorEventHandler TerminalErrorRaised;

        public TerminalConnection()
        {
        }

        public TerminalConnection(string connectionString, string sshUser = null, SecureString sshPassword = null)
        {
            // The parsed data chooses the backend in Start and is sent with every Connect call.
            _connectionData = ConnectionStringHelper.Deserialize(connectionString);
            ConnectionString = connectionString;

            _sshUser = sshUser;
            _sshPassword = sshPassword;
        }

        public string ConnectionString { get; }
        /// <summary>
        /// True only while a service exists and the last status reported through ConnectionChanged
        /// was Connected.
        /// </summary>
        public virtual bool Connected { get => _service is not null && ConnectionStatus.Connected == _connectionStatus; }

        public virtual bool Start(bool autoConnect, CommandOptions options, bool recordingMode)
        {
            // The whole startup runs as a single workload under Utils.RunWithTimeoutAsync with the
            // caller's options.
            Func<CancellationToken, bool> workload = ct =>
            {
                // Returns early only when a backend is already in use. In host mode _service stays
                // null until Connect succeeds.
                if (_service is not null) return true;

                // The UiPath and UiPathNew providers, and Generic in in-process mode, run inside
                // this process; every other combination uses external hosts.
                if ((TerminalProviderType.UiPath == _connectionData.ProviderType) ||
                    (TerminalProviderType.UiPathNew == _connectionData.ProviderType) ||
                    (_connectionData.InProcessMode && TerminalProviderType.Generic == _connectionData.ProviderType))
                {
                    _service = new InprocessTerminalProxy(_connectionData, this, _sshUser , _sshPassword);
                }
                else
                {
                    // The host executables are located relative to this assembly's folder: two
                    // levels up, then under the host and framework subfolders.
                    var brokerProcessPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    var hostAssembliesPath = Path.GetFullPath(Path.Combine(brokerProcessPath, ServiceConfig.UpFolder, ServiceConfig.UpFolder, ServiceConfig.HostPath, ServiceConfig.FrameworkPath));
                    var brokerProcessX86Path = Path.Combine(hostAssembliesPath, ServiceConfig.ServiceHostProcess);
                    var brokerProcessX64Path = Path.Combine(hostAssembliesPath, ServiceConfig.ServiceHostProcessX64);

                    if (!File.Exists(brokerProcessX86Path))
                        throw new Exception(string.Format(Properties.UiPath_Terminal.TeminalHostNotFoundException, brokerProcessX86Path));

                    //Load studio nuget assemblies in the host process also
                    var nugetFolders = StudioIntegration.GetNugetFolders();
                    // Each NuGet folder is quoted so a path containing spaces stays one argument,
                    // and duplicates are dropped; two identical folders yield a single argument.
                    var args = new List<string>();
                    foreach (var folder in nugetFolders)
                    {
                        args.Add("\"" + folder + "\"");
                        Log.Instance.Trace("Processing assembly: {0}", folder);
                    }
                    args = args.Distinct().ToList();

                    string argsNuget = string.Join(" ", args);

                    // The hosts start one after the other. StartHostProcess subtracts each start's
                    // duration from options.Timeout, so the remaining budget carries into the
                    // second start and into Connect.
                    _processIdX86 = StartHostProcess(options, brokerProcessX86Path, argsNuget);
                    // The endpoint name is derived from the host's process id, so this proxy can
                    // only be created after the process has started.
                    _hostServiceX86 = new TerminalServiceProxy(ServiceConfig.GetServiceHostEndpointName(_processIdX86), this);

                    _processIdX64 = StartHostProcess(options, brokerProcessX64Path, argsNuget);
                    _hostServiceX64 = new TerminalServiceProxy(ServiceConfig.GetServiceHostEndpointName(_processIdX64), this);
                }

                // The mode is written into the shared connection data before Connect so that the
                // backend receives it.
                _connectionData.Mode = recordingMode ? ConnectionMode.Record : ConnectionMode.Play;

                if (autoConnect)
                {
                    // If autoconnect fails, everything started so far is torn down before the
                    // exception is thrown.
                    var connectResult = Connect(options);
                    if (connectResult != TerminalResultCode.Success)
                    {
                        Shutdown();
                        throw new Exception(string.Format(Properties.UiPath_Terminal.TeminalConnectException, connectResult));
                    }
                }

                // In host mode without autoConnect, true only means the 32-bit proxy exists, not
                // that a connection was made.
                return _service is not null || _hostServiceX86 is not null;
            };

            Log.Instance.Trace("TerminalConnection.Start RunWithTimeoutAsync");
            // .Result blocks the caller until the workload finishes or the timeout elapses.
            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        /// <summary>
        /// Launches one host executable, waits until it signals readiness and returns its process
        /// id. If readiness does not arrive in time, the process is killed and an exception thrown.
        /// </summary>
        private int StartHostProcess(CommandOptions options, string brokerProcessPath, string args)
        {
            Stopwatch hostWatch = Stopwatch.StartNew();

            ProcessStartInfo brokerStartInfo = new ProcessStartInfo()
            {
                Arguments = args,
                FileName = brokerProcessPath,
                WorkingDirectory = Path.GetDirectoryName(brokerProcessPath),
                UseShellExecute = false
            };

            //Remove DOTNET_ROOT environment variable otherwise the process will not start
            //(the only reason to have DOTNET_ROOT for studio is when its installed side by side with UiPath robot, but in such a scenario we won't want to use the studio dotnet framework when running a process tests from studio)
            brokerStartInfo.Environment.Remove("DOTNET_ROOT");

            Process brokerProcess = Process.Start(brokerStartInfo);

            // A positive options.Timeout is used as given; otherwise the default start timeout
            // applies.
            int timeToWait = ((options != null) && (options.Timeout > 0)) ? options.Timeout : ServiceConfig.DefaultStartTimeoutMS;

            if (!WaitForHostService(timeToWait, brokerProcess.Id))
            {
                // The host is stopped before throwing so that no half-started host is left
                // running.
                if (!brokerProcess.HasExited) brokerProcess.Kill();
                throw new Exception(string.Format(Properties.UiPath_Terminal.TeminalHostWaitException, timeToWait));
            }

            hostWatch.Stop();
            if ((options != null) && (options.Timeout > 0))
            {
                // Charges the elapsed start time to the caller's budget with a floor of 1 ms;
                // Timeout 5000 and a 1200 ms start leave 3800. The floor keeps later
                // positive-timeout checks from falling back to the default.
                options.Timeout = Math.Max(1, options.Timeout - (int)hostWatch.ElapsedMilliseconds);
            }

            return brokerProcess.Id;
        }

        /// <summary>
        /// Polls every 10 ms until the host's named sync mutex exists or the timeout passes. The
        /// mutex is only opened to test that it exists and is closed at once, never held.
        /// </summary>
        private static bool WaitForHostService(int timeout, int hostProcessId)
        {
            // A non-positive timeout falls back to the default so the loop below stays bounded.
            if (timeout <= 0)
                timeout = ServiceConfig.DefaultStartTimeoutMS;

            string syncMutexName = ServiceConfig.GetSyncMutexName(hostProcessId);
            try
            {
                Stopwatch timer = Stopwatch.StartNew();
                // The do-while checks at least once, even if no time is left.
                do
                {
                    if (Mutex.TryOpenExisting(syncMutexName, out Mutex m))
                    {
                        m.Close();
                        return true;
                    }

                    // Mono shares no named mutex between processes; there the host's pipe shows it
                    // serving.
                    if (Type.GetType("Mono.Runtime") != null && File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + ServiceConfig.GetServiceHostEndpointName(hostProcessId))))
                        return true;

                    Thread.Sleep(10);
                }
                while (timer.ElapsedMilliseconds < timeout);

                return false;
            }
            catch (Exception e)
            {
                // Any error while probing counts as not ready, so the caller kills the host and
                // throws.
                Trace.TraceError("Error waiting for Terminal host service: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Tears down in order: disconnect, shut down the active service, then end the host
        /// processes. Errors in the first two steps are ignored so that the processes are still
        /// ended.
        /// </summary>
        public virtual void Shutdown()
        {
            // Set first so that a later Dispose does nothing, even if the teardown below fails.
            _disposed = true;
            try
            {
                // Uses a fixed disconnect timeout rather than any caller options.
                Disconnect(new CommandOptions(ServiceConfig.DisconnectTimeoutMS));
                _service?.Shutdown(null, default);
                _service = null;
            }
            catch (Exception)
            {
            }

            // Both are called every time; after Connect one id is already 0 and is skipped.
            EndX86Process();
            EndX64Process();
        }

        private void EndX86Process()
        {
            EndProcessId(_processIdX86);
            _processIdX86 = 0;
        }

        private void EndX64Process()
        {
            EndProcessId(_processIdX64);
            _processIdX64 = 0;
        }

        /// <summary>
        /// Gives the host ServiceStopTimeoutMS to exit on its own, then kills it. An id of 0, or an
        /// id whose process cannot be found, is ignored.
        /// </summary>
        private void EndProcessId(int processId)
        {
            try
            {
                if (processId > 0)
                {
                    var process = Process.GetProcessById(processId);

                    if (!process.WaitForExit(ServiceConfig.ServiceStopTimeoutMS))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With a service chosen, forwards to it. Otherwise tries the 32-bit host, then the 64-bit
        /// one, and adopts the first that returns Success. Throws when neither a service nor a host
        /// proxy exists.
        /// </summary>
        public TerminalResultCode Connect(CommandOptions options)
        {
            if (_service is null)
            {
                //We don't know yet which host process to use (x32 or x64) so calling connect on both.
                //We next determine which process was actually able to establish a connection to mainframe and we use that going forward
                if (_hostServiceX86 is not null || _hostServiceX64 is not null)
                {
                    Log.Instance.Trace("TerminalConnection Connect: trying Connect in the 32bit Host process");
                    // With ?. a missing 32-bit proxy makes the comparison false, so control falls
                    // through to the 64-bit attempt.
                    if (_hostServiceX86?.Connect(_connectionData, options, new Message(), default).Result == TerminalResultCode.Success)
                    {
                        Log.Instance.Trace("TerminalConnection Connect: Connect success in the 32bit Host process");
                        _service = _hostServiceX86;
                        // The losing host is shut down and its process ended, so only one host
                        // stays alive.
                        _hostServiceX64?.Shutdown(options, default);
                        EndX64Process();

                        return TerminalResultCode.Success;
                    }

                    Log.Instance.Trace("TerminalConnection Connect: Connect failed in the 32bit Host process. Trying the 64bit process");
                    if (_hostServiceX64?.Connect(_connectionData, options, new Message(), default).Result == TerminalResultCode.Success)
                    {
                        Log.Instance.Trace("TerminalConnection Connect: Connect success in the 64bit Host process");
                        _service = _hostServiceX64;
                        _hostServiceX86?.Shutdown(options, default);
                        EndX86Process();

                        return TerminalResultCode.Success;
                    }

                    Log.Instance.Trace("TerminalConnection Connect: Connect failed in the 64bit Host process");
                    // After a double failure both hosts remain running; the autoConnect path in
                    // Start then calls Shutdown.
                    return TerminalResultCode.ErrorCreatingTerminalProxy;
                }

                throw new Exception(Properties.UiPath_Terminal.TerminalServiceException);
            }

            return _service.Connect(_connectionData, options, new Message(), default).Result;
        }

        public TerminalResultCode Disconnect(CommandOptions options)
        {
            TerminalResultCode result = TerminalResultCode.Success;

            // Runs only while Connected, so Success is returned when there is nothing to
            // disconnect.
            if (_service is not null && _connectionStatus == ConnectionStatus.Connected)
            {
                result = _service.Disconnect(options, default).Result;
            }

            return result;
        }

        /// <summary>
        /// Returns null without a service. If the backend does not answer within options.Timeout,
        /// returns a ScreenData whose Error is Timeout instead of blocking further.
        /// </summary>
        public ScreenData GetScreen(CommandOptions options)
        {
            if (_service is null)
            {
                return null;
            }

            using (var cts = new CancellationTokenSource())
            {
                var t = _service.GetScreen(options, cts.Token);
                // Waits for whichever finishes first, the call or the delay. The token is never
                // cancelled here, so a late reply is simply not read.
                Task.WhenAny(t, Task.Delay(options.Timeout)).Wait();
                if (!t.IsCompleted)
                {
                    var screenData = new ScreenData();
                    screenData.Error = TerminalResultCode.Timeout;
                    return screenData;
                }

                return t.Result;
            }
        }

        /// <summary>
        /// Stores the status before raising the event, so handlers and WaitConnected already see
        /// the updated Connected value.
        /// </summary>
        public async Task ConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            _connectionStatus = status;
            if (TerminalConnectionChanged != null)
            {
                // Handlers run on the thread pool, and the callback completes only after they
                // finish because the task is awaited.
                await Task.Run(() => TerminalConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(status, error)));
            }
        }

        public async Task CursorChanged(CursorPosition cursor)
        {
            if (TerminalCursorChanged != null)
            {
                await Task.Run(() => TerminalCursorChanged?.Invoke(this, new CursorChangedEventArgs(cursor)));
            }
        }

        public async Task ScreenChanged(ScreenData screenData)
        {
            if (TerminalScreenChanged != null)
            {
                await Task.Run(() => TerminalScreenChanged?.Invoke(this, new ScreenChangedEventArgs(screenData)));
            }
        }

        public async Task FieldChanged(TerminalField field, CursorPosition cursor)
        {
            if (TerminalFieldChanged != null)
            {
                await Task.Run(() => TerminalFieldChanged?.Invoke(this, new FieldChangedEventArgs(field, cursor)));
            }
        }

        public async Task ErrorRaised(TerminalResultCode error)
        {
            if (TerminalErrorRaised != null)
            {
                await Task.Run(() => TerminalErrorRaised?.Invoke(this, new TerminalErrorEventArgs(error)));
            }
        }

        /// <summary>
        /// Calls Shutdown only if it has not already run.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Shutdown();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared command pattern: return ServiceNotConnected when not connected, otherwise run the
        /// proxy call under RunWithTimeoutAsync and block for its result.
        /// </summary>
        public virtual TerminalResultCode MoveCursor(CursorPosition cursor, CommandOptions options)
        {
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            TerminalResultCode workload(CancellationToken token) => _service.MoveCursor(cursor, options, token).Result;

            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        public TerminalResultCode MoveCursor(int row, int column, CommandOptions options)
        {
            return MoveCursor(new CursorPosition(row, column), options);
        }

        public virtual TerminalResultCode SetField(TerminalField criteria, string text, CommandOptions options)
        {
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            TerminalResultCode workload(CancellationToken token) => _service.SetField(criteria, text, options, token).Result;

            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        /// <summary>
        /// The backend replies with JSON holding the text and a result code. The text stays empty
        /// when not connected.
        /// </summary>
        public virtual TerminalResultCode GetField(TerminalField field, CommandOptions options, out string text)
        {
            text = string.Empty;
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            string workload(CancellationToken token) => _service.GetField(field, options, token).Result;

            string fieldTextWithResult = Utils.RunWithTimeoutAsync(workload, options).Result;
            TextWithResultCode textResult = JsonConvert.DeserializeObject<TextWithResultCode>(fieldTextWithResult);
            text = textResult.Text;

            return textResult.ResultCode;
        }

        public virtual TerminalResultCode GetText(CommandOptions options, out string text)
        {
            text = string.Empty;
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            string workload(CancellationToken token) => _service.GetText(options, token).Result;

            string screenTextWithResult = Utils.RunWithTimeoutAsync(workload, options).Result;

            TextWithResultCode textResult = JsonConvert.DeserializeObject<TextWithResultCode>(screenTextWithResult);
            text = textResult.Text;

            return textResult.ResultCode;
        }

        public virtual TerminalResultCode GetTextAtPosition(TerminalField criteria, int? length, CommandOptions options, out string text)
        {
            text = string.Empty;
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            string workload(CancellationToken token) => _service.GetTextAtPosition(criteria, length, options, token).Result;

            string valueWithResult = Utils.RunWithTimeoutAsync(workload, options).Result;

            TextWithResultCode textResult = JsonConvert.DeserializeObject<TextWithResultCode>(valueWithResult);
            text = textResult.Text;

            return textResult.ResultCode;
        }

        public virtual TerminalResultCode GetScreenArea(TerminalField criteria, CommandOptions options, out string text)
        {
            text = string.Empty;
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            string workload(CancellationToken token) => _service.GetScreenArea(criteria, options, token).Result;

            string screenTextWithResult = Utils.RunWithTimeoutAsync(workload, options).Result;

            TextWithResultCode textResult = JsonConvert.DeserializeObject<TextWithResultCode>(screenTextWithResult);
            text = textResult.Text;

            return textResult.ResultCode;
        }

        /// <summary>
        /// Black acts as the failure marker. It is the out value when not connected, and a Black
        /// reply from the backend is reported as GetColorError.
        /// </summary>
        public virtual TerminalResultCode GetColorAtPosition(int row, int column, CommandOptions options, out System.Drawing.Color color)
        {
            color = System.Drawing.Color.Black;
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            using (var cts = new CancellationTokenSource())
            {
                var t = _service.GetColorAtPosition(row, column, options, cts.Token);
                // Waits at most options.Timeout ms directly, without going through
                // RunWithTimeoutAsync.
                t.Wait(options.Timeout);
                if (!t.IsCompleted)
                    return TerminalResultCode.Timeout;

                color = t.Result;
                if (color == System.Drawing.Color.Black)
                    return TerminalResultCode.GetColorError;

                return TerminalResultCode.Success;
            }
        }

        public virtual TerminalResultCode SendKeys(string keys, CommandOptions options)
        {
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            TerminalResultCode workload(CancellationToken token) => _service.SendKeys(keys, options, token).Result;

            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        public virtual TerminalResultCode SendControlKey(ControlKey key, CommandOptions options)
        {
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            TerminalResultCode workload(CancellationToken token) => _service.SendControlKey(key, options, token).Result;

            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        public virtual TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, CommandOptions options)
        {
            if (!Connected)
                return TerminalResultCode.ServiceNotConnected;

            TerminalResultCode workload(CancellationToken token) => _service.WaitText(criteria, text, matchCase, options, token).Result;

            return Utils.RunWithTimeoutAsync(workload, options).Result;
        }

        /// <summary>
        /// Control-key notifications raise no event; the callback only completes after a 10 ms
        /// delay.
        /// </summary>
        public async Task ControlKeyPressed(ControlKey key)
        {
            await Task.Run(() => Thread.Sleep(10));
        }

        /// <summary>
        /// Returns false at once without a service. Otherwise it polls Connected every 100 ms up to
        /// timeout/100 times: timeout 250 gives 2 tries, about 200 ms, and a non-positive timeout
        /// gives only the final check.
        /// </summary>
        public virtual bool WaitConnected(int timeout)
        {
            if (_service is null)
                return false;

            if (Connected)
                return true;

            int noOfTry = timeout > 0 ? timeout / 100 : 0;
            while (noOfTry > 0)
            {
                Thread.Sleep(100);
                noOfTry--;
                if (Connected)
                    return true;
            }

            return Connected;
        }
    }
}
