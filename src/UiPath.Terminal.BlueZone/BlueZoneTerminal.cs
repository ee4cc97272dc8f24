/*
 * Drives a BlueZone terminal session through two channels. The first is a late-bound COM object
 * created from the BZWhll.WhllObj ProgID; it creates, connects and deletes sessions, and it walks
 * fields and reads colors on non-VT screens. The second is an EHLL bridge loaded from
 * ehlapi32.dll; it handles cursor, text, keys, readiness and change queries. Connect creates the
 * COM object, attaches the bridge to the new session name and starts a polling timer, and
 * Disconnect undoes these steps in reverse order. The timer raises CursorChanged and
 * ScreenChanged. Most failures are caught, logged and returned as TerminalResultCode values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Linq.Expressions;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Generic.EHLLApi;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;
using ErrorConstants = UiPath.Terminal.BlueZone.EnumWhllConst.ErrorConstants;
using System.Configuration;

namespace UiPath.Terminal.BlueZone
{
    /// <summary>
    /// State shared between calls: _terminal and _sessionName are set by Connect, and
    /// _ehllBridgeHelper is non-null only between a successful InitializeEhll and ReleaseEhll. Most
    /// actions dereference the bridge directly, so calling them before Connect ends in their catch
    /// blocks and returns Failure or an empty result.
    /// </summary>
    public class BlueZoneTerminal : ITerminalClient, ITerminalActions, ITerminalEvents
    {
        /// <summary>
        /// Milliseconds. Serves both as the fallback for the BZConnectionDelay setting and as the
        /// polling timer interval.
        /// </summary>
        private const int DEFAULT_CONNECTION_DELAY = 1000;

        /// <summary>
        /// Name returned by the COM NewSession call; the bridge attaches to it and DeleteSession
        /// removes it.
        /// </summary>
        private string _sessionName = string.Empty;
        /// <summary>
        /// Set in Connect from the profile file extension or from the connection data. BZVT
        /// switches GetScreen to bridge-side field parsing, shifts positions in GetCursorPosition
        /// and selects VT control key codes.
        /// </summary>
        private BZTerminalType _terminalType = BZTerminalType.BZMainframe;

        System.Timers.Timer _terminalPokeTimer = null;
        /// <summary>
        /// Last cursor position seen by the poller or recorded by UpdateCursor. Each tick compares
        /// against these two fields so CursorChanged is raised only on a real move.
        /// </summary>
        int _lastCursorRow = 0;
        int _lastCursorColumn = 0;
        /// <summary>
        /// Late-bound COM object: every member call is resolved at run time, so a misnamed member
        /// or wrong argument fails only when that line executes.
        /// </summary>
        dynamic _terminal;
        EhllBridge _ehllBridgeHelper = null;

        #region Events
        public event ScreenChangedEventHandler ScreenChanged;

        public event FieldChangedEventHandler FieldChanged;

        public event CursorChangedEventHandler CursorChanged;

        public event ConnectionChangedEventHandler ConnectionChanged;

        public event ControlKeyReceivedEventHandler ControlKeyReceived;

        public event TerminalErrorEventHandler TerminalErrorRaised;
        #endregion

        #region class variables
        /// <summary>
        /// Module name searched among the current process's loaded modules to find the BlueZone
        /// install folder.
        /// </summary>
        static readonly string COM_OBJECT_DLL = "bzwhll.dll";

        /// <summary>
        /// EHLL library handed to the bridge. The bare name is used unless a folder is found next
        /// to the COM DLL.
        /// </summary>
        static readonly string EHLL_IMPL_DLL = "ehlapi32.dll";

        /// <summary>
        /// Exported entry point the bridge resolves inside the EHLL library.
        /// </summary>
        static readonly string EHLL_FUNCTION_NAME = "hllapi";

        #endregion


        #region class methods
        /// <summary>
        /// Runs three bridge steps in a fixed order: load the library and entry point, attach to
        /// the session in _sessionName, then start notifications. A non-success code throws into
        /// the catch block, which logs, releases the bridge and clears the field. The caller
        /// therefore gets the failing step's code, and Connected reports false. For example, if
        /// Attach returns a failure code, result keeps that code and StartNotification never runs.
        /// </summary>
        private TerminalResultCode InitializeEhll()
        {
            Log.Instance.Trace("BluezoneTerminal.InitializeEhll initializing");

            TerminalResultCode result = TerminalResultCode.NotInitialized;

            try
            {
                _ehllBridgeHelper = new EhllBridge(false);
                result = _ehllBridgeHelper.Initialize(GetEhllImplDll(), EHLL_FUNCTION_NAME);
                Log.Instance.Trace("BluezoneTerminal.InitializeEhll EHLL bridge init returned {0}", result);

                if (TerminalResultCode.Success != result)
                {
                    throw new Exception("Error initializing EHLLL library");
                }

                // _sessionName must already hold the name from the COM NewSession call, so this
                // can only succeed after Connect has created the session.
                result = _ehllBridgeHelper.Attach(_sessionName);
                Log.Instance.Trace("BluezoneTerminal.InitializeEhll EHLL bridge attach returned {0}", result);
                
                if (TerminalResultCode.Success != result)
                {
                    throw new Exception("Error attaching to session");
                }

                result = _ehllBridgeHelper.StartNotification();
                Log.Instance.Trace("BluezoneTerminal.InitializeEhll EHLL bridge notifications returned {0}", result);

                if (TerminalResultCode.Success != result)
                {
                    throw new Exception("Error starting notifications");
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error(ex);
                _ehllBridgeHelper.Release();
                _ehllBridgeHelper = null;
            }

            Log.Instance.Trace("BluezoneTerminal.InitializeEhll exiting with result {0}", result);
            return result;
        }

        /// <summary>
        /// Stops notifications before releasing the library, then clears the field so Connected
        /// reports false. A second call does nothing because of the null check. Exceptions are
        /// logged, not rethrown, so Disconnect still goes on to delete the COM session.
        /// </summary>
        private void ReleaseEhll()
        {
            Log.Instance.Trace("BluezoneTerminal.ReleaseEhll enter");

            try
            {
                if (_ehllBridgeHelper != null)
                {
                    _ehllBridgeHelper.StopNotification();
                    _ehllBridgeHelper.Release();

                    _ehllBridgeHelper = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error(ex);
            }

            Log.Instance.Trace("BluezoneTerminal.ReleaseEhll exit");
        }

        /// <summary>
        /// Walks the modules already loaded in this process for the COM DLL and builds the EHLL
        /// path from that module's folder. For example, folder\bzwhll.dll gives
        /// folder\ehlapi32.dll. With no match, the bare file name is returned and the normal DLL
        /// search order applies.
        /// </summary>
        string GetEhllImplDll()
        {
            string result = EHLL_IMPL_DLL;

            // The using declaration disposes the Process object when the method returns.
            using var currentProcess = Process.GetCurrentProcess();
            foreach (ProcessModule module in currentProcess.Modules)
            {
                if (module.ModuleName.Equals(COM_OBJECT_DLL, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = Path.Combine(Path.GetDirectoryName(module.FileName), EHLL_IMPL_DLL);

                    break;
                }
            }
            Log.Instance.Trace("BluezoneTerminal.GetEhllImplDll return: {0}", result);
            return result;
        }
        #endregion

        #region ITerminalClient implementation
        /// <summary>
        /// Needs both a live bridge and a successful Ping, so it is false before InitializeEhll
        /// succeeds and after ReleaseEhll. The poll timer checks it on every tick.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool result = _ehllBridgeHelper != null && _ehllBridgeHelper.Ping();
                Log.Instance.Trace("BluezoneTerminal.Connected return: {0}", result);
                return result;
            }
        }

        /// <summary>
        /// Creates the COM object and reads the delay setting. It then creates and connects a
        /// session, either from a profile file or from host and port, and connects it to the host.
        /// The BlueZone code is mapped, and only on Success are EHLL and the poll timer started. A
        /// COMException returns TerminalNotFound; any other exception returns Failure.
        /// </summary>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            Log.Instance.Trace("BluezoneTerminal.Connect enter");

            try
            {
                // Returns null when the ProgID is not registered, which becomes
                // GenericBlueZoneError without an exception.
                Type terminalType = Type.GetTypeFromProgID("BZWhll.WhllObj");
                if (null == terminalType)
                {
                    return TerminalResultCode.GenericBlueZoneError;
                }

                Log.Instance.Trace("BluezoneTerminal.Connect creating BZWhll object");
                _terminal = Activator.CreateInstance(terminalType);

                if (null == _terminal)
                {
                    return TerminalResultCode.GenericBlueZoneError;
                }

                int connectionDelay = DEFAULT_CONNECTION_DELAY;
                try
                {
                    // A missing setting makes int.Parse throw ArgumentNullException, and a
                    // non-numeric one throws FormatException. Both are logged, and the 1000 ms
                    // default is kept.
                    connectionDelay = int.Parse(ConfigurationManager.AppSettings["BZConnectionDelay"]);
                }
                catch (Exception exp)
                {
                    Log.Instance.Error("BluezoneTerminal.Connect error reading BZConnectionDelay : {0}", exp.ToString());
                }
                ErrorConstants blueZoneError = ErrorConstants.whllErrSuccess;
                Log.Instance.Info("BluezoneTerminal.Connect using delay {0}", connectionDelay.ToString());

                // The profile branch sleeps before Connect and again before connectToHost, and
                // both branches sleep once more after the if. With a 1000 ms delay, a profile
                // connection waits about three seconds and an address connection about one.
                if (ConnectionType.ConnectionProfile == connectionData.ConnectionType)
                {
                    Log.Instance.Trace("BluezoneTerminal.Connect using profile, autodetecting type");
                    // The return value is ignored. An unrecognized extension or a failed detection
                    // leaves BZMainframe.
                    DetectTerminalTypeInProfileFile(connectionData.Profile, out _terminalType);
                    Log.Instance.Trace("BluezoneTerminal.Connect autodetected type {0}", _terminalType);

                    _sessionName = _terminal.NewSession(_terminalType, connectionData.Profile);
                    Log.Instance.Trace("BluezoneTerminal.Connect created session {0}", _sessionName);

                    Thread.Sleep(connectionDelay);

                    blueZoneError = (ErrorConstants)_terminal.Connect(_sessionName);

                    Log.Instance.Trace("BluezoneTerminal.Connect connect to session returned {0}", blueZoneError);
                    // Locked is treated like success and goes on to connectToHost, whose code then
                    // replaces blueZoneError. Any other Connect code skips connectToHost and is
                    // mapped as it stands.
                    if (ErrorConstants.whllErrSuccess == blueZoneError || ErrorConstants.whllErrLocked == blueZoneError)
                    {
                        Thread.Sleep(connectionDelay);
                        // The host terminal type comes from BlueZoneSpecific for the detected BZ
                        // type. The session id is narrowed to a byte for the call.
                        blueZoneError = (ErrorConstants)_terminal.connectToHost(BlueZoneSpecific.GetConnectToHostTerminalType(_terminalType), (byte)_terminal.GetSessionId());
                        Log.Instance.Trace("BluezoneTerminal.Connect connectToHost returned {0}", blueZoneError);
                    }
                }
                else
                {
                    Log.Instance.Trace("BluezoneTerminal.Connect using address, autodetecting type");
                    _terminalType = BlueZoneSpecific.FromUiPathTerminalType(connectionData.TerminalType);
                    Log.Instance.Trace("BluezoneTerminal.Connect autodetected type {0}", _terminalType);

                    // The address branch always uses the standard 24x80 display mode. Parameters
                    // are set before NewSession, which gets an empty profile.
                    _terminal.TCPSetParameters(connectionData.Host, BZDisplayModes.Standard_24x80, connectionData.Port);
                    _sessionName = _terminal.NewSession(_terminalType, "");
                    Log.Instance.Trace("BluezoneTerminal.Connect created session {0}", _sessionName);
                    
                    blueZoneError = (ErrorConstants)_terminal.Connect(_sessionName);

                    Log.Instance.Trace("BluezoneTerminal.Connect connect to session returned {0}", blueZoneError);
                    if (ErrorConstants.whllErrSuccess == blueZoneError || ErrorConstants.whllErrLocked == blueZoneError)
                    {
                        blueZoneError = (ErrorConstants)_terminal.connectToHost(BlueZoneSpecific.GetConnectToHostTerminalType(_terminalType), (byte)_terminal.GetSessionId());
                        Log.Instance.Trace("BluezoneTerminal.Connect connectToHost returned {0}", blueZoneError);
                    }
                }

                Thread.Sleep(connectionDelay);

                // Only whllErrSuccess maps to Success. Any other final code, including Locked
                // returned by connectToHost, skips EHLL and the timer and is returned as the
                // result.
                TerminalResultCode result = GetError(blueZoneError);
                
                if (TerminalResultCode.Success == result)
                {                    
                    Log.Instance.Trace("BluezoneTerminal.Connect intializing EHLL");
                    result = InitializeEhll();
                    Log.Instance.Trace("BluezoneTerminal.Connect intialize EHLL returned {0}", result);
                }
                
                if (TerminalResultCode.Success == result)
                {                    
                    Log.Instance.Trace("BluezoneTerminal.Connect intializing polling");
                    // The polling timer is created only once EHLL is up, since every tick reads
                    // through _ehllBridgeHelper. Its interval reuses the 1000 ms default, not the
                    // configured delay. A timer left by an earlier Connect is stopped first.
                    _terminalPokeTimer?.Stop();
                    _terminalPokeTimer = new System.Timers.Timer(DEFAULT_CONNECTION_DELAY);
                    _terminalPokeTimer.Elapsed += _terminalPoke_Elapsed;
                    _terminalPokeTimer.AutoReset = true;
                    _terminalPokeTimer.Start();
                }

                // Colors are read only when Mode equals the enum's default value. This runs even
                // when the connection failed.
                colorsAvailable = default(ConnectionMode).Equals(connectionData.Mode);

                Log.Instance.Trace("BluezoneTerminal.Connect returning with result {0}", result);
                return result;
            }
            catch (COMException cex)
            {
                Log.Instance.Error("Error connecting terminal: {0}", cex.ToString());

                return TerminalResultCode.TerminalNotFound;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error connecting terminal: {0}", ex.ToString());

                return TerminalResultCode.Failure;
            }
        }

        /// <summary>
        /// Tears down in order: polling timer, then EHLL bridge, then COM session. Stopping the
        /// timer first keeps new ticks from starting while the bridge is released.
        /// </summary>
        public TerminalResultCode Disconnect()
        {
            Log.Instance.Trace("BluezoneTerminal.Disconnect enter");

            TerminalResultCode result = TerminalResultCode.Success;

            if (_terminalPokeTimer != null)
            {
                Log.Instance.Trace("BluezoneTerminal.Disconnect releasing polling");
                _terminalPokeTimer.Stop();
                _terminalPokeTimer = null;
            }
            
            try
            {
                Log.Instance.Trace("BluezoneTerminal.Disconnect releasing EHLL");
                ReleaseEhll();

                // Without a COM object the result is TerminalHandleDoesNotExist. Exceptions are
                // logged and give Failure.
                if (null != _terminal)
                {
                    Log.Instance.Trace("BluezoneTerminal.Disconnect stopping session");
                    ErrorConstants blueZoneError = (ErrorConstants)_terminal.DeleteSession(_sessionName);
                    Log.Instance.Trace("BluezoneTerminal.Disconnect stop session returned {0}", blueZoneError);

                    result = GetError(blueZoneError);
                    // Cleared whatever DeleteSession reported, so the COM object is not reused by
                    // later calls.
                    _terminal = null;
                }
                else
                {
                    result = TerminalResultCode.TerminalHandleDoesNotExist;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error disconnecting terminal: {0}", ex.ToString());
                result = TerminalResultCode.Failure;
            }

            return result;
        }

        /// <summary>
        /// Size, cursor and raw text always come from the bridge. Fields come from the bridge for
        /// VT and from a COM field walk for other types. The cursor here is the raw bridge value,
        /// without the VT shift from GetCursorPosition. On an exception the error is logged and the
        /// partly filled ScreenData is returned.
        /// </summary>
        public ScreenData GetScreen()
        {
            Log.Instance.Trace("BluezoneTerminal.GetScreen enter");

            ScreenData result = new ScreenData();
            try
            {
                result.Size = _ehllBridgeHelper.GetScreenSize();
                _ehllBridgeHelper.GetCursor(out int row, out int column);
                result.Cursor = new CursorPosition(row, column);
                _ehllBridgeHelper.GetScreenText(out string rawText);

                result.RawText = rawText;

                List<TerminalField> fields = null;
                if (BZTerminalType.BZVT.Equals(_terminalType))
                {
                    // For VT the bridge parses fields out of the raw text, and its result code is
                    // stored in result.Error. An empty list becomes an empty array.
                    result.Error = _ehllBridgeHelper.GetFields(rawText, ref fields);
                    Log.Instance.Trace("BluezoneTerminal.GetScreen - bridge returned: {0}, field couint = {1}", result.Error, fields.Count);
                    result.Fields = fields.Count > 0 ? fields.ToArray() : Array.Empty<TerminalField>();
                }
                else
                {
                    // COM field walk: First and Next return 0 while a field is positioned.
                    // Zero-length fields are skipped without being added.
                    dynamic blueZoneScreenField = this._terminal.Field();
                    int walkResult = blueZoneScreenField.First();

                    List<TerminalField> parsedFields = new List<TerminalField>();
                    while (walkResult == 0)
                    {
                        if (blueZoneScreenField.Length > 0)
                        {
                            TerminalField crtField = this.ConvertField(blueZoneScreenField, result.Size);
                            // Ends the walk as soon as a field repeats the start row, start column
                            // and end column of one already collected, so a walk that returns to a
                            // known field stops instead of adding duplicates.
                            if(parsedFields.Count(field => field.ColStart == crtField.ColStart
                                               && field.RowStart == crtField.RowStart
                                               && field.ColEnd == crtField.ColEnd) > 0)
                            {
                                break;
                            }
                            // One COM color read per field, taken at the field's start position.
                            // It is Green when colors are unavailable.
                            crtField.ForegroundColor = GetColorAtPosition(crtField.RowStart, crtField.ColStart).ToArgb();
                            parsedFields.Add(crtField);
                        }
                        
                        walkResult = blueZoneScreenField.Next();
                    }

                    result.Fields = parsedFields.ToArray();                    
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("GetScreen error: {0}", ex.ToString());
            }
            Log.Instance.Trace("BluezoneTerminal.GetScreen exit, text: {0}", result.RawText);
            return result;
        }

        /// <summary>
        /// Set by Connect and cleared after the first failed color read. Later reads then skip the
        /// COM call and return Green until the next Connect.
        /// </summary>
        bool colorsAvailable = false;

        /// <summary>
        /// Converts the COM field color at a one-based position through
        /// BlueZoneSpecific.ConvertColor. It falls back to Green when colors are off or the call
        /// throws.
        /// </summary>
        public Color GetColorAtPosition(int row, int column)
        {
            Color result = Color.Green;

            if (colorsAvailable)
            {
                try
                {
                    Log.Instance.Trace("BluezoneTerminal.GetFieldColor enter");

                    return BlueZoneSpecific.ConvertColor((BZFieldColors)this._terminal.GetFieldColor(row, column));                   
                }
                catch(Exception ex)
                {
                    colorsAvailable = false;
                    Log.Instance.Error("BluezoneTerminal.GetFieldColor error: {0}", ex.ToString());
                }
            }            
            
            return result;
        }

        /// <summary>
        /// Row and column pass to the bridge unchanged. The bridge's code is returned, and an
        /// exception gives Failure.
        /// </summary>
        public TerminalResultCode MoveCursor(int row, int column)
        {
            try
            {
                Log.Instance.Trace("BluezoneTerminal.MoveCursor enter");
                TerminalResultCode result = _ehllBridgeHelper.MoveCursor(row, column);

                Log.Instance.Trace("BluezoneTerminal.MoveCursor set cursor returned {0}", result);
                return result;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("MoveCursor error: {0}", ex.ToString());
            }
            return TerminalResultCode.Failure;
        }

        /// <summary>
        /// Writes the text through the bridge and reads the field back into actualText only on
        /// success, so actualText stays empty on any failure. An exception logs only its message
        /// and returns Failure.
        /// </summary>
        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {           
            Log.Instance.Trace("BluezoneTerminal.SetField - enter");
            TerminalResultCode result = TerminalResultCode.Success;
            actualText = string.Empty;

            try
            {
                result = _ehllBridgeHelper.SetFieldText(criteria, text);

                if (result == TerminalResultCode.Success)
                {
                    _ehllBridgeHelper.GetFieldText(criteria, ref actualText);
                }
            }
            catch(Exception ex)
            {
                Log.Instance.Error("SetField error: {0}", ex.Message);
                result = TerminalResultCode.Failure;
            }

            Log.Instance.Trace("BluezoneTerminal.SetField - exit: {0}", result);
            return result;
        }

        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            throw new NotImplementedException();
        }

        public TerminalResultCode SendKeys(string keys)
        {
            try
            {
                Log.Instance.Trace("BluezoneTerminal.SendKeys enter");
                // In EHLL key strings '@' starts a key mnemonic, so a literal '@' must be doubled.
                // For example, "a@b" is sent as "a@@b" and types the character instead of a
                // command.
                string escapedKeys = keys.Replace("@", "@@");

                TerminalResultCode result = _ehllBridgeHelper.SendKeys(escapedKeys);

                Log.Instance.Trace("BluezoneTerminal.SendKeys returned {0}", result);
                return result;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendKeys error: {0}", ex.ToString());
            }
            return TerminalResultCode.Failure;
        }

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            try
            {
                Log.Instance.Trace("BluezoneTerminal.SendControlKey enter");
                // The key code comes from EhllTerminal.GetControlKeyCode with a VT flag. It is
                // sent without the '@' doubling used by SendKeys, so its sequence keeps its
                // meaning.
                TerminalResultCode result = _ehllBridgeHelper.SendKeys(EhllTerminal.GetControlKeyCode(key, BZTerminalType.BZVT.Equals(_terminalType)));                
                
                Log.Instance.Trace("BluezoneTerminal.SendControlKey returned {0}", result);
                return result;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendControlKey error: {0}", ex.ToString());
            }
            return TerminalResultCode.Failure;
        }

        /// <summary>
        /// Polls the bridge's IsReady through Utils.WaitUntilConditionOrTimeout. The result starts
        /// as TerminalScreenNotReady, so both a timeout and an exception return that code.
        /// </summary>
        public TerminalResultCode WaitScreenReady(int timeout)
        {
            Log.Instance.Trace("BluezoneTerminal.WaitScreenReady enter");
            TerminalResultCode result = TerminalResultCode.TerminalScreenNotReady;
            try
            {
                if(Utils.WaitUntilConditionOrTimeout(() => _ehllBridgeHelper.IsReady(), timeout))
                {
                    result = TerminalResultCode.Success;
                }                           
            }
            catch (Exception ex)
            {
                Log.Instance.Error("WaitKbEnabled error: {0}", ex.Message);
            }

            return result;
        }

        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            //redundant
            //keep it for backwards compatibility
            return WaitScreenReady(timeout);
        }

        #endregion

        #region Notifications
        /// <summary>
        /// Forwards the incoming sender, not this, with status Closed.
        /// </summary>
        void _terminal_Closed(object sender, EventArgs e)
        {
            ConnectionChanged?.Invoke(sender, new ConnectionChangedEventArgs(ConnectionStatus.Closed, TerminalResultCode.Success));

            Log.Instance.Trace("BluezoneTerminal._terminal_Closed");
        }

        /// <summary>
        /// Forwards the incoming sender, not this, with status Disconnected.
        /// </summary>
        void _terminal_BeforeDisconnect(object sender, EventArgs e)
        {
            ConnectionChanged?.Invoke(sender, new ConnectionChangedEventArgs(ConnectionStatus.Disconnected, TerminalResultCode.Success));

            Log.Instance.Trace("BluezoneTerminal._terminal_BeforeDisconnect");
        }

        /// <summary>
        /// Reads the cursor from the bridge only when raiseEvent is true and the read succeeds.
        /// With raiseEvent false nothing is read or recorded.
        /// </summary>
        private void UpdateCursor(bool raiseEvent = true)
        {
            if (raiseEvent && TerminalResultCode.Success == _ehllBridgeHelper.GetCursor(out int row, out int column))
            {
                UpdateCursor(row, column, raiseEvent);
            }
        }

        /// <summary>
        /// For VT each coordinate gets one added, so 0,0 becomes 1,1; other types pass through
        /// unchanged. Only FieldChanged arguments use it, while CursorChanged carries the raw
        /// values.
        /// </summary>
        CursorPosition GetCursorPosition(int row, int column)
        {
            CursorPosition result = new CursorPosition(row, column);

            if(BZTerminalType.BZVT.Equals(_terminalType))
            {
                ++result.Row;
                ++result.Column;
            }

            return result;
        }

        /// <summary>
        /// Always records the position. CursorChanged is raised only when requested and someone is
        /// subscribed.
        /// </summary>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            this._lastCursorRow = row;
            this._lastCursorColumn = column;

            if (raiseEvent && this.CursorChanged != null)
            {
                this.CursorChanged(this, new CursorChangedEventArgs(new CursorPosition(row, column)));
            }
        }

        /// <summary>
        /// Records the position silently first, so the next poll tick does not raise CursorChanged
        /// for this same position.
        /// </summary>
        private void RaiseFieldChanged(TerminalField field, int row, int column)
        {
            UpdateCursor(row, column, false);

            this.FieldChanged?.Invoke(
               this,
               new FieldChangedEventArgs(
                   field,
                   GetCursorPosition(row, column)));
        }

        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            this.ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(status, error));
        }

        private void RaiseControlKeyReceived(ControlKey controlKey)
        {
            this.ControlKeyReceived?.Invoke(this, new ControlKeyReceivedEventArgs(controlKey));
        }

        private void RaiseTerminalErrorRaised(TerminalResultCode terminalError)
        {
            this.TerminalErrorRaised?.Invoke(this, new TerminalErrorEventArgs(terminalError));
        }

        /// <summary>
        /// Builds a full screen through GetScreen. When called from the System.Timers.Timer tick,
        /// handlers run on a thread-pool thread.
        /// </summary>
        private void RaiseScreenChanged() 
        {
            this.ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(GetScreen()));
        }

        /// <summary>
        /// Runs on each timer interval while Connected. It raises CursorChanged when the cursor
        /// differs from the last recorded position, then raises ScreenChanged when QueryUpdate
        /// reports an update. Exceptions log only their message and do not stop the auto-resetting
        /// timer.
        /// </summary>
        void _terminalPoke_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.Connected)
                {
                    _ehllBridgeHelper.GetCursor(out int currentRow, out int currentColumn);
                    if (this._lastCursorRow != currentRow || this._lastCursorColumn != currentColumn)
                    {
                        UpdateCursor(currentRow, currentColumn, true);
                    }

                    if (TerminalResultCode.Success == _ehllBridgeHelper.QueryUpdate(out bool screenUpdated) && screenUpdated)
                    {
                        RaiseScreenChanged();
                    }                                          
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error querying screen changed: {0}", ex.Message);
            }
        }
        #endregion

        #region BlueZone APIs        
        /// <summary>
        /// Converts the COM field's one-based linear Pos into one-based row and column values. With
        /// 80 columns, Pos 81 and Length 10 give start 2,1 and end 2,10. A field running past the
        /// last row is clipped. On 24x80, Pos 1901 and Length 200 give start 24,61 and a computed
        /// end row of 27, so the end is clipped to 24,80.
        /// </summary>
        private TerminalField ConvertField(dynamic field, ScreenSize screenSize)
        {
            TerminalField result = new TerminalField();

            int fieldStart = field.Pos - 1;
            result.RowStart = 1 + (fieldStart / screenSize.Columns); //one based system
            result.ColStart = 1 + (fieldStart % screenSize.Columns); //one based system

            int fieldEnd = fieldStart + (field.Length - 1);
            result.RowEnd = 1 + (fieldEnd / screenSize.Columns);  //one based system
            result.ColEnd = 1 + (fieldEnd % screenSize.Columns);  //one based system

            result.Text = field.Text;
            result.Length = field.Length;
            
            if (result.RowEnd > screenSize.Rows)
            {
                result.RowEnd = screenSize.Rows;
                result.ColEnd = screenSize.Columns;

                // Length is recomputed from the clipped end. In the 24x80 example: (24-24)*80 + 80
                // - 61 + 1 = 20, and the text is cut to 20 characters.
                result.Length = (result.RowEnd - result.RowStart) * screenSize.Columns + result.ColEnd - result.ColStart + 1;
                result.Text = result.Text.Substring(0, result.Length);
            }

            result.Modified = field.Modified;
            result.Protected = field.Protected;

            // Light pen is always reported as false.
            result.LightPen = false;
            result.Visible = field.Visible;

            return result;
        }


        /// <summary>
        /// Maps COM error codes to result codes. The three "updated" codes all collapse to
        /// ScreenUpdated, and any code not listed becomes Failure.
        /// </summary>
        private TerminalResultCode GetError(ErrorConstants code)
        {
            switch (code)
            {
                case ErrorConstants.whllErrSuccess:
                    return TerminalResultCode.Success;
                case ErrorConstants.whllErrNotConnected:
                    return TerminalResultCode.TerminalHandleDoesNotExist;
                case ErrorConstants.whllErrBadParameter:
                    return TerminalResultCode.GenericBlueZoneError_BadParameter;
                case ErrorConstants.whllErrBusy:
                    return TerminalResultCode.GenericBlueZoneError_EHLLBusy;
                case ErrorConstants.whllErrLocked:
                    return TerminalResultCode.GenericBlueZoneError_Locked;
                case ErrorConstants.whllErrTruncated:
                    return TerminalResultCode.GenericBlueZoneError_Truncated;
                case ErrorConstants.whllErrBadPosition:
                    return TerminalResultCode.GenericBlueZoneError_BadPosition;
                case ErrorConstants.whllErrBadOperation:
                    return TerminalResultCode.GenericBlueZoneError_BadOperation;
                case ErrorConstants.whllErrSysError:
                    return TerminalResultCode.GenericBlueZoneError_SystemError;
                case ErrorConstants.whllErrNotSupported:
                    return TerminalResultCode.GenericBlueZoneError_NotSupported;
                case ErrorConstants.whllErrUnavailable:
                    return TerminalResultCode.GenericBlueZoneError_FunctionNotAvailable;
                case ErrorConstants.whllErrStopped:
                    return TerminalResultCode.GenericBlueZoneError_KeyboardStopped;
                case ErrorConstants.whllErrOIAUpdated:
                case ErrorConstants.whllErrPSUpdated:
                case ErrorConstants.whllErrAllUpdated:
                    return TerminalResultCode.GenericBlueZoneError_ScreenUpdated;
                case ErrorConstants.whllErrNotFound:
                    return TerminalResultCode.GenericBlueZoneError_NotFound;
                case ErrorConstants.whllErrZeroLenField:
                    return TerminalResultCode.GenericBlueZoneError_ZeroLengthFeld;
                default:
                    return TerminalResultCode.Failure;
            }
        }

        /// <summary>
        /// Matches the profile extension case-insensitively after trimming dots: zmd gives
        /// Mainframe, zad gives iSeries, zvt gives VT. Any other extension returns false with
        /// BZMainframe. A null path makes Trim throw, which is caught, logged and returns false.
        /// </summary>
        private bool DetectTerminalTypeInProfileFile(string profileFile, out BZTerminalType bzTerminalType)
        {
            Log.Instance.Trace("BluezoneTerminal.DetectTerminalTypeInProfileFile enter");

            bzTerminalType = BZTerminalType.BZMainframe;
            try
            {
                string extension = Path.GetExtension(profileFile).Trim(new char[] { '.' });

                if (0 == string.Compare("zmd", extension, true))
                {
                    bzTerminalType = BZTerminalType.BZMainframe;
                    Log.Instance.Trace("BluezoneTerminal.DetectTerminalTypeInProfileFile detected MF");
                    return true;
                }
                else if (0 == string.Compare("zad", extension, true))
                {
                    bzTerminalType = BZTerminalType.BZiSeries;
                    Log.Instance.Trace("BluezoneTerminal.DetectTerminalTypeInProfileFile detected AS");
                    return true;
                }
                else if (0 == string.Compare("zvt", extension, true))
                {
                    bzTerminalType = BZTerminalType.BZVT;
                    Log.Instance.Trace("BluezoneTerminal.DetectTerminalTypeInProfileFile detected VT");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error reading and detecting terminal type: {0}", ex);

                return false;
            }
            return false;
        }
        #endregion
    }
}
