/*
 * Wraps a host terminal session driven through the Aut* COM automation objects so the
 * ITerminalClient, ITerminalActions and ITerminalEvents interfaces can use it. Every COM call runs
 * on the single worker thread created in the constructor. Each public method dispatches an
 * Internal* method there and turns exceptions into TerminalResultCode values. Screen reads combine
 * the presentation space text and field list with EHLL colour data, which is created lazily and
 * only in recording mode. ScreenChanged is raised from presentation-space notifications, and
 * CursorChanged is raised by a poll timer that compares cursor positions. Disconnect tears
 * everything down and stops the worker thread, so the instance is finished after it.
 */
using AutConnListTypeLibrary;
using AutConnMgrTypeLibrary;
using AutOIATypeLibrary;
using AutPSTypeLibrary;
using AutSessTypeLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.IBM.Properties;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.IBM
{
    public partial class IBMTerminal : ITerminalClient, ITerminalActions, ITerminalEvents
    {
        private static readonly int WAIT_FOR_SESSION = 30000;
        /// <summary>
        /// Session type that marks a character-mode session. For it, InternalGetScreen skips field
        /// enumeration and colour lookup. GetControlKeyCode compares against the same literal
        /// separately, so both must change together.
        /// </summary>
        private static readonly string VT_SESSION_TYPE = "ASCII";
        /// <summary>
        /// Module name searched for among the process's loaded modules. If it is not found, this
        /// bare name is passed to the bridge as-is.
        /// </summary>
        private static readonly string EHLL_IMPL_DLL = "pcshll32.dll";
        /// <summary>
        /// Name of the exported entry point handed to EhllBridge.Initialize.
        /// </summary>
        private static readonly string EHLL_FUNCTION_NAME = "hllapi";
        /// <summary>
        /// Connection name used as CONNNAME in StartPcomm, as the EHLL attach target, by
        /// StopConnection and by the SessionExists lookup. It stays empty until something assigns
        /// it.
        /// </summary>
        private string SessionName = string.Empty;
        /// <summary>
        /// Compared with "ASCII" to choose between field-based screen reads and key mnemonics.
        /// </summary>
        private string sessionType = string.Empty;
        private AutConnMgr IbmManager;
        private AutSess2 IbmSession;
        private AutOIA IbmOIA;
        private AutPS IbmPS;
        /// <summary>
        /// Every COM object is touched only through this thread. Disconnect sets it to null. After
        /// that, Connected catches the failed dispatch and returns false, so the gated methods
        /// return TerminalNotAttached.
        /// </summary>
        private StaThread StaWorkingThread;
        /// <summary>
        /// Its Elapsed handler is TerminalPoke_Elapsed. InternalDisconnect stops it and drops the
        /// reference.
        /// </summary>
        private System.Timers.Timer TerminalPokeTimer;
        /// <summary>
        /// Last cursor position reported through CursorChanged. It starts at (0,0), so the first
        /// poll that sees any other position raises the event.
        /// </summary>
        private int LastCursorRow;
        private int LastCursorColumn;
        /// <summary>
        /// Gates all EHLL use. While it is false, GetEhllBridge returns null and every field gets
        /// the default LightGreen colour.
        /// </summary>
        private bool recordingMode;
        /// <summary>
        /// Created lazily by GetEhllBridge. ReleaseEhll clears it.
        /// </summary>
        private UiPath.Terminal.Generic.EHLLApi.EhllBridge _ehllBridgeHelper;
        public event ScreenChangedEventHandler ScreenChanged;

        /// <summary>
        /// The accessors are empty, so subscribing has no effect and this event is never raised.
        /// </summary>
        public event FieldChangedEventHandler FieldChanged
        {
            add {}
            remove {}
        }

        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        public event ControlKeyReceivedEventHandler ControlKeyReceived;
        public event TerminalErrorEventHandler TerminalErrorRaised;

        /// <summary>
        /// The worker thread starts immediately, so every instance owns a running thread until
        /// Disconnect shuts it down.
        /// </summary>
        public IBMTerminal()
        {
            StaWorkingThread = StaThread.Create();
            StaWorkingThread.Start();
        }

        /// <summary>
        /// Runs Initialize and then Attach. Each non-success code is turned into an exception so
        /// both failures share one cleanup path that detaches, releases and clears the field. The
        /// returned code is the one from the step that failed. For example, if Initialize succeeds
        /// and Attach returns some error code, that code is returned and the bridge field ends up
        /// null.
        /// </summary>
        private TerminalResultCode InitializeEhll()
        {
            // This value is kept only when the bridge constructor or Initialize throws rather than
            // returning a code.
            TerminalResultCode result = TerminalResultCode.EhllError;
            try
            {
                _ehllBridgeHelper = new UiPath.Terminal.Generic.EHLLApi.EhllBridge(StaWorkingThread, true);
                result = _ehllBridgeHelper.Initialize(GetEhllImplDll(), EHLL_FUNCTION_NAME, null);
                if (result != TerminalResultCode.Success)
                    throw new Exception(Properties.UiPath_Terminal_IbmRes.EhllInitializeException);
                result = _ehllBridgeHelper.Attach(SessionName);
                if (result != TerminalResultCode.Success)
                    throw new Exception(Properties.UiPath_Terminal_IbmRes.EhllAttachException);
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error(ex);
                _ehllBridgeHelper.Detach();
                _ehllBridgeHelper.Release();
                _ehllBridgeHelper = null;
            }
            return result;
        }

        /// <summary>
        /// Stops notifications before detaching and releasing. Exceptions are logged and swallowed
        /// so InternalDisconnect can go on with its remaining steps.
        /// </summary>
        private void ReleaseEhll()
        {
            try
            {
                if (_ehllBridgeHelper != null)
                {
                    _ehllBridgeHelper.StopNotification();
                    _ehllBridgeHelper.Detach();
                    _ehllBridgeHelper.Release();
                    _ehllBridgeHelper = null;
                }
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error(ex);
            }
        }

        /// <summary>
        /// If the process already has the module loaded, its full path is returned, so the bridge
        /// uses that same copy. The name match ignores case.
        /// </summary>
        private string GetEhllImplDll()
        {
            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                if (module.ModuleName.Equals(EHLL_IMPL_DLL, StringComparison.InvariantCultureIgnoreCase))
                    return module.FileName;
            }
            return EHLL_IMPL_DLL;
        }

        /// <summary>
        /// Builds the connection string and starts the connection through IbmManager. IbmManager
        /// and SessionName must already be set. For example, profile "My Host" with session "A" and
        /// a hidden window gives "PROFILE='My Host' CONNNAME=A WINSTATE=HIDE ".
        /// </summary>
        private void StartPcomm(string profile, bool showTerminal)
        {
            System.Text.StringBuilder connectionString = new System.Text.StringBuilder();
            // Only a space triggers the single-quote wrapping. Other profile text is inserted
            // unquoted.
            if (profile.Contains(" "))
                connectionString.AppendFormat("PROFILE='{0}' CONNNAME={1}", profile, SessionName);
            else
                connectionString.AppendFormat("PROFILE={0} CONNNAME={1}", profile, SessionName);
            if (!showTerminal)
                connectionString.Append(" WINSTATE=HIDE ");
            UiPath.Terminal.Helpers.Log.Instance.Trace("Attempting to load pcomm using connection string : {0}", connectionString);
            IbmManager.StartConnection(connectionString.ToString());
        }

        /// <summary>
        /// Teardown runs in this order: EHLL bridge, poll timer, presentation-space event
        /// registrations, session events and communication, then the manager connection. The first
        /// exception skips the remaining steps and yields OperationFailed. The finally block clears
        /// every COM reference regardless, so Connected reports false afterwards.
        /// </summary>
        private TerminalResultCode InternalDisconnect()
        {
            TerminalResultCode terminalResultCode = TerminalResultCode.Success;
            try
            {
                ReleaseEhll();
                if (TerminalPokeTimer != null)
                {
                    TerminalPokeTimer.Stop();
                    TerminalPokeTimer = null;
                }
                if (IbmPS != null)
                {
                    IbmPS.UnregisterCommEvent();
                    IbmPS.UnregisterKeyEvent();
                    IbmPS.UnregisterPSEvent();
                }
                if (IbmSession != null)
                {
                    IbmSession.UnregisterCommEvent();
                    IbmSession.UnregisterSessionEvent();
                    IbmSession.StopCommunication();
                }
                if (IbmManager != null)
                    IbmManager.StopConnection(SessionName, Type.Missing);
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("Disconnect error: {0}", ex.Message);
                terminalResultCode = TerminalResultCode.OperationFailed;
            }
            finally
            {
                IbmPS = null;
                IbmOIA = null;
                IbmSession = null;
                IbmManager = null;
            }
            return terminalResultCode;
        }

        /// <summary>
        /// The result starts as ScraperError, so any exception leaves that code. Reads run in this
        /// order: cursor, size, fields, then raw text. Success is set before the raw-text read, and
        /// the catch resets it to ScraperError if that read throws.
        /// </summary>
        private ScreenData InternalGetScreen()
        {
            ScreenData screenData = new ScreenData()
            {
                Error = TerminalResultCode.ScraperError
            };
            try
            {
                screenData.Cursor = new CursorPosition(IbmPS.CursorPosRow, IbmPS.CursorPosCol);
                screenData.Size = new ScreenSize(IbmPS.NumRows, IbmPS.NumCols);
                var fields = new List<TerminalField>();
                // For ASCII sessions Fields stays an empty array and no colour data is fetched.
                if (!VT_SESSION_TYPE.Equals(sessionType))
                {
                    byte[] screenInformation = null;
                    // The colour bytes are fetched once per screen and shared by every
                    // ConvertField call. They stay null when not in recording mode.
                    var bridge = GetEhllBridge();
                    if (bridge != null)
                        bridge.GetScreenColorsInformation(ref screenInformation);
                    var list = IbmPS.autECLFieldList as IAutFieldList;
                    // The list is refreshed first so it reflects the current screen rather than an
                    // earlier read.
                    list.Refresh();
                    // The COM list is indexed from 1, hence i + 1. With Count 3, items 1, 2 and 3
                    // are read.
                    for (int i = 0; i < list.Count; i++)
                    {
                        var field = ConvertField(list[i + 1] as IAutFieldInfo, screenInformation);
                        // ConvertField returns null for zero-length fields, so those never reach
                        // the array.
                        if (field != null)
                            fields.Add(field);
                    }
                }
                screenData.Fields = fields.ToArray();
                screenData.Error = TerminalResultCode.Success;
                // Every optional argument is omitted, leaving position and length to the library's
                // defaults.
                screenData.RawText = IbmPS.GetText(Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("InternalGetScreen error: {0}", ex.Message);
                screenData.Error = TerminalResultCode.ScraperError;
            }
            return screenData;
        }

        private TerminalResultCode InternalMoveCursor(int row, int column)
        {
            try
            {
                // Coordinates are passed straight through without range checks. Any COM error
                // becomes MoveCursorFailed.
                IbmPS.SetCursorPos(row, column);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("MoveCursor error: {0}", ex.Message);
                return TerminalResultCode.MoveCursorFailed;
            }
        }

        /// <summary>
        /// Only the field's start row and column are used. The text is written there and read back
        /// from the same position so the caller can compare what the host accepted. actualText
        /// stays empty on failure.
        /// </summary>
        private TerminalResultCode InternalSetField(TerminalField criteria, string text, out string actualText)
        {
            actualText = string.Empty;
            try
            {
                IbmPS.SetText(text, criteria.RowStart, criteria.ColStart);
                // The length argument is omitted, so the read-back length is left to the library.
                actualText = IbmPS.GetText(criteria.RowStart, criteria.ColStart, Type.Missing);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("SetField error: {0}", ex.Message);
                return TerminalResultCode.SetFieldFailed;
            }
        }

        private TerminalResultCode InternalSendKeys(string keys)
        {
            try
            {
                // keys uses the library's bracketed mnemonic syntax, for example "[Enter]" as
                // produced by GetControlKeyCode.
                IbmPS.SendKeys(keys, Type.Missing, Type.Missing);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("SendKeys error: {0}", ex.Message);
                return TerminalResultCode.SendKeysFailed;
            }
        }

        private TerminalResultCode InternalWaitKbEnabled(int timeout)
        {
            try
            {
                // A false return means the timeout elapsed, while an exception means the wait
                // itself failed. Callers get distinct codes for the two cases.
                if (!IbmOIA.WaitForInputReady(timeout))
                    return TerminalResultCode.WaitKbEnabledFailedTimeout;
                else
                    return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("WaitKbEnabled error: {0}", ex.Message);
                return TerminalResultCode.WaitKbEnabledFailed;
            }
        }

        /// <summary>
        /// Uses the bridge field directly rather than GetEhllBridge, so recording mode is not
        /// checked here. Any exception, including one raised when no bridge exists, returns
        /// Color.Black.
        /// </summary>
        private Color InternalGetColorAtPosition(int row, int column)
        {
            try
            {
                byte[] screenInformation = null;
                _ehllBridgeHelper.GetScreenColorsInformation(ref screenInformation);
                return _ehllBridgeHelper.GetFieldColor(row, column, screenInformation);
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("GetColor error: {0}", ex.Message);
                return Color.Black;
            }
        }

        /// <summary>
        /// Connect is not gated by Connected. Dispatch failures, including those after Disconnect,
        /// return TerminalNotFound.
        /// </summary>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            try
            {
                return (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalConnect(connectionData)));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.Connect Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public TerminalResultCode Disconnect()
        {
            try
            {
                // The internal disconnect runs before the thread is shut down, because it still
                // needs the thread to reach the COM objects.
                TerminalResultCode res = (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalDisconnect()));
                this.StaWorkingThread.Shutdown();
                // After this the instance cannot reconnect. A second Disconnect fails on the null
                // thread and returns TerminalNotFound.
                this.StaWorkingThread = null;
                return res;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.Disconnect Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public bool Connected
        {
            get
            {
                try
                {
                    // Evaluated on the worker thread. It is true only when manager, session and
                    // presentation space all exist and the session reports Ready. IbmOIA is not
                    // checked.
                    return (bool)this.StaWorkingThread.Invoke((Func<bool>)(() =>
                    {
                        try
                        {
                            if (IbmManager != null)
                            {
                                return IbmSession != null && IbmSession.Ready && IbmPS != null;
                            }
                        }
                        catch (Exception ex)
                        {
                            UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.Connected exception: {0}", ex.Message);
                        }
                        return false;
                    }));
                }
                catch (Exception ex)
                {
                    UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.Connected Dispatch exception: {0}", ex.Message);
                    return false;
                }
            }
        }

        public ScreenData GetScreen()
        {
            try
            {
                // Each public action below follows this pattern: a Connected check (its own
                // dispatch), then a second dispatch for the work. Because these are separate
                // dispatches, the state can change between them, and the Internal method's own
                // try/catch covers that case.
                if (!Connected)
                    return new ScreenData() { Error = TerminalResultCode.TerminalNotAttached };

                return (ScreenData)this.StaWorkingThread.Invoke((Func<ScreenData>)(() => this.InternalGetScreen()));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.GetScreen Dispatch exception: {0}", ex.Message);
                return new ScreenData() { Error = TerminalResultCode.TerminalNotFound };
            }
        }

        public TerminalResultCode MoveCursor(int row, int column)
        {
            try
            {
                if (!Connected)
                    return TerminalResultCode.TerminalNotAttached;

                return (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalMoveCursor(row, column)));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.MoveCursor Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            actualText = string.Empty;
            try
            {
                if (!Connected)
                    return TerminalResultCode.TerminalNotAttached;

                string fieldText = string.Empty;
                // An out parameter cannot be captured by a lambda, so a local receives the text
                // and is copied out afterwards.
                TerminalResultCode res = (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalSetField(criteria, text, out fieldText)));
                actualText = fieldText;
                return res;
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.SetField Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public TerminalResultCode SendKeys(string keys)
        {
            try
            {
                if (!Connected)
                    return TerminalResultCode.TerminalNotAttached;

                return (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalSendKeys(keys)));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.SendKeys Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            try
            {
                // An unmapped key makes GetControlKeyCode throw, which is caught here and reported
                // as SendControlKeyFailed. Otherwise SendKeys supplies its own gating and error
                // codes.
                return SendKeys(GetControlKeyCode(key));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("SendControlKey error: {0}", ex.Message);
                return TerminalResultCode.SendControlKeyFailed;
            }
        }

        public TerminalResultCode WaitScreenReady(int timeout)
        {
            // Readiness is taken to mean keyboard input is enabled. No screen-content check is
            // made.
            return WaitKbEnabled(timeout);
        }

        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            try
            {
                if (!Connected)
                    return TerminalResultCode.TerminalNotAttached;

                return (TerminalResultCode)this.StaWorkingThread.Invoke((Func<TerminalResultCode>)(() => this.InternalWaitKbEnabled(timeout)));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.WaitKbEnabled Dispatch exception: {0}", ex.Message);
                return TerminalResultCode.TerminalNotFound;
            }
        }

        public Color GetColorAtPosition(int row, int column)
        {
            try
            {
                // A disconnected terminal and a genuinely black cell both yield Color.Black.
                if (!Connected)
                    return Color.Black;

                return (Color)this.StaWorkingThread.Invoke((Func<Color>)(() => this.InternalGetColorAtPosition(row, column)));
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.WaitKbEnabled Dispatch exception: {0}", ex.Message);
                return Color.Black;
            }
        }

        /// <summary>
        /// Runs on the timer's thread. The Connected check is one dispatch and the cursor read is a
        /// second. UpdateCursor is called inside the second dispatch, so CursorChanged handlers run
        /// on the worker thread.
        /// </summary>
        private void TerminalPoke_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (Connected)
                {
                    try
                    {
                        this.StaWorkingThread.Invoke((Action)(() =>
                        {
                            try
                            {
                                int currentRow = IbmPS.CursorPosRow;
                                int currentColumn = IbmPS.CursorPosCol;
                                // Only a change in row or column raises the event, so a steady
                                // cursor produces no events.
                                if (LastCursorRow != currentRow || LastCursorColumn != currentColumn)
                                {
                                    UpdateCursor(currentRow, currentColumn);
                                }
                            }
                            catch (Exception ex)
                            {
                                UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.poll error getting cursor position: {0}", ex.Message);
                            }
                        }));

                    }
                    catch (Exception ex)
                    {
                        UiPath.Terminal.Helpers.Log.Instance.Error("IBMTerminal.poll dispatch exception: {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                UiPath.Terminal.Helpers.Log.Instance.Error("Poll timer error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The stored position is always updated. Passing raiseEvent false resynchronises it
        /// silently so the next poll does not report the same move.
        /// </summary>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            LastCursorRow = row;
            LastCursorColumn = column;
            if (raiseEvent && CursorChanged != null)
                CursorChanged(this, new CursorChangedEventArgs(new CursorPosition
                {
                    Row = row,
                    Column = column
                }));
        }

        /// <summary>
        /// This and the other stop, error and comm handlers below only log, with reason codes
        /// passed through unchanged.
        /// </summary>
        private void _autPs_NotifyPSStop(ref int Reason)
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyPSStop: {0}", Reason);
        }

        /// <summary>
        /// RaiseScreenChanged is pushed onto the thread pool so this callback does not wait for
        /// GetScreen, which itself dispatches to the worker thread.
        /// </summary>
        private void _autPs_NotifyPSEvent()
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyPSEvent");
            Task.Run(() =>
            {
                RaiseScreenChanged();
            });
        }

        private void _autPs_NotifyPSError()
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyPSError");
        }

        private void _autPs_NotifyKeyStop(ref int Reason)
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyKeyStop: {0}", Reason);
        }

        private void _autPs_NotifyKeyEvent(string KeyType, string KeyData, out bool PassItOn)
        {
            // Every key is passed on to the host. It is only logged here.
            PassItOn = true;
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyKeyEvent: {0}, {1}", KeyType, KeyData);
        }

        private void _autPs_NotifyKeyError()
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyKeyError");
        }

        private void _autPs_NotifyCommStop(ref int Reason)
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyCommStop: {0}", Reason);
        }

        private void _autPs_NotifyCommEvent(bool connected)
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyCommEvent: {0}", connected);
        }

        private void _autPs_NotifyCommError()
        {
            UiPath.Terminal.Helpers.Log.Instance.Info("_autPs_NotifyCommError");
        }

        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            // Event arguments are built only when a subscriber exists.
            if (this.ConnectionChanged != null)
                this.ConnectionChanged(this, new ConnectionChangedEventArgs(status, error));
        }

        private void RaiseControlKeyReceived(ControlKey controlKey)
        {
            if (this.ControlKeyReceived != null)
                this.ControlKeyReceived(this, new ControlKeyReceivedEventArgs(controlKey));
        }

        private void RaiseTerminalErrorRaised(TerminalResultCode terminalError)
        {
            if (this.TerminalErrorRaised != null)
                this.TerminalErrorRaised(this, new TerminalErrorEventArgs(terminalError));
        }

        /// <summary>
        /// Each notification carries a full GetScreen snapshot, which may hold an error code
        /// instead of content, for example TerminalNotAttached.
        /// </summary>
        private void RaiseScreenChanged()
        {
            if (this.ScreenChanged != null)
                this.ScreenChanged(this, new ScreenChangedEventArgs(this.GetScreen()));
        }

        /// <summary>
        /// Refreshes the connection list and tries the single letters A to Z in order, returning
        /// the first one with no existing connection. For example, with A and B open it returns
        /// "C". If all 26 are taken it returns false with an empty name.
        /// </summary>
        private bool GetFirstAvailableSessionName(out string sessionName)
        {
            sessionName = string.Empty;
            ((IAutConnList)this.IbmManager.autECLConnList).Refresh();
            for (char c = 'A'; c <= 'Z'; ++c)
            {
                object connection = ((IAutConnList)this.IbmManager.autECLConnList).FindConnectionByName(c.ToString());
                if (connection == null)
                {
                    sessionName = c.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each ControlKey to its bracketed mnemonic for SendKeys. Any key without a case
        /// throws with the resource message.
        /// </summary>
        private string GetControlKeyCode(ControlKey key)
        {
            switch (key)
            {
                case ControlKey.Enter:
                    // Character-mode sessions need "[newline]" instead of "[Enter]". This is the
                    // same literal as VT_SESSION_TYPE.
                    if (!"ASCII".Equals(this.sessionType))
                        return "[Enter]";
                    else
                        return "[newline]";
                case ControlKey.Tab:
                    return "[Tab]";
                case ControlKey.BackTab:
                    return "[BackTab]";
                case ControlKey.Down:
                    return "[Down]";
                case ControlKey.Up:
                    return "[Up]";
                case ControlKey.Right:
                    return "[Right]";
                case ControlKey.Left:
                    return "[Left]";
                case ControlKey.Insert:
                    return "[Insert]";
                case ControlKey.PF1:
                    return "[PF1]";
                case ControlKey.PF2:
                    return "[PF2]";
                case ControlKey.PF3:
                    return "[PF3]";
                case ControlKey.PF4:
                    return "[PF4]";
                case ControlKey.PF5:
                    return "[PF5]";
                case ControlKey.PF6:
                    return "[PF6]";
                case ControlKey.PF7:
                    return "[PF7]";
                case ControlKey.PF8:
                    return "[PF8]";
                case ControlKey.PF9:
                    return "[PF9]";
                case ControlKey.PF10:
                    return "[PF10]";
                case ControlKey.PF11:
                    return "[PF11]";
                case ControlKey.PF12:
                    return "[PF12]";
                case ControlKey.PF13:
                    return "[PF13]";
                case ControlKey.PF14:
                    return "[PF14]";
                case ControlKey.PF15:
                    return "[PF15]";
                case ControlKey.PF16:
                    return "[PF16]";
                case ControlKey.PF17:
                    return "[PF17]";
                case ControlKey.PF18:
                    return "[PF18]";
                case ControlKey.PF19:
                    return "[PF19]";
                case ControlKey.PF20:
                    return "[PF20]";
                case ControlKey.PF21:
                    return "[PF21]";
                case ControlKey.PF22:
                    return "[PF22]";
                case ControlKey.PF23:
                    return "[PF23]";
                case ControlKey.PF24:
                    return "[PF24]";
                case ControlKey.PA1:
                    // From here on the mnemonics are lower case. The strings reach SendKeys
                    // unchanged.
                    return "[pa1]";
                case ControlKey.PA2:
                    return "[pa2]";
                case ControlKey.PA3:
                    return "[pa3]";
                case ControlKey.Clear:
                    return "[clear]";
                case ControlKey.Reset:
                    return "[reset]";
                case ControlKey.Attn:
                    return "[attn]";
                case ControlKey.Backspace:
                    return "[backspace]";
                case ControlKey.Home:
                    return "[home]";
                case ControlKey.Delete:
                    return "[delete]";
                case ControlKey.PageDown:
                    return "[pagedn]";
                case ControlKey.PageUp:
                    return "[pageup]";
                case ControlKey.EraseEof:
                    return "[eraseeof]";
                case ControlKey.EraseInput:
                    return "[erinp]";
                default:
                    throw new Exception(Properties.UiPath_Terminal_IbmRes.InvalidControlKeyException);
            }
        }

        /// <summary>
        /// Copies geometry, text and attributes from the COM field. Zero-length fields return null,
        /// and InternalGetScreen drops them.
        /// </summary>
        private TerminalField ConvertField(IAutFieldInfo field, byte[] screenInformation)
        {
            if (field.Length == 0)
                return null;

            TerminalField terminalField = new TerminalField();
            terminalField.RowStart = field.StartRow;
            terminalField.ColStart = field.StartCol;
            terminalField.RowEnd = field.EndRow;
            terminalField.ColEnd = field.EndCol;
            terminalField.Text = field.GetText();
            terminalField.Length = field.Length;
            terminalField.Modified = field.Modified;
            terminalField.Protected = field.Protected;
            // PenDetectable maps to LightPen and Display maps to Visible.
            terminalField.LightPen = field.PenDetectable;
            terminalField.Visible = field.Display;

            // The colour is taken at the field's start cell from the shared screen bytes. Without
            // a bridge, the LightGreen ARGB value is used.
            var bridge = GetEhllBridge();
            if (bridge != null)
                terminalField.ForegroundColor = bridge.GetFieldColor(terminalField.RowStart, terminalField.ColStart, screenInformation).ToArgb();
            else
                terminalField.ForegroundColor = Color.LightGreen.ToArgb();

            return terminalField;
        }

        /// <summary>
        /// Returns null outside recording mode. An existing bridge is re-attached to SessionName on
        /// every call, which means once per screen read and once per converted field. Creation is
        /// double-checked under the lock. If InitializeEhll fails the field stays null, and callers
        /// fall back to defaults.
        /// </summary>
        private UiPath.Terminal.Generic.EHLLApi.EhllBridge GetEhllBridge()
        {
            if (!this.recordingMode)
                return null;
            if (this._ehllBridgeHelper != null)
            {
                this._ehllBridgeHelper.Attach(this.SessionName);
                return this._ehllBridgeHelper;
            }
            lock (this)
            {
                if (this._ehllBridgeHelper == null)
                {
                    this.InitializeEhll();
                }
                return this._ehllBridgeHelper;
            }
        }

        /// <summary>
        /// Refreshes the connection list and looks up SessionName. On a miss it sleeps 10 ms before
        /// returning false, so a caller polling in a loop waits at least 10 ms per failed check.
        /// </summary>
        private bool SessionExists()
        {
            ((IAutConnList)this.IbmManager.autECLConnList).Refresh();
            if (((IAutConnList)this.IbmManager.autECLConnList).FindConnectionByName(this.SessionName) != null)
                return true;
            Thread.Sleep(10);
            return false;
        }
    }
}
