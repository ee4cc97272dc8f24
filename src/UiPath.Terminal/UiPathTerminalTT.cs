/*
 * Implements the terminal client interface on top of a TTermCore session, covering the connection
 * life cycle, screen reading, typing and keyboard-state waits. Connect creates the manager and
 * session, applies the comms, emulation and encryption properties, starts the session and
 * connects. It then subscribes to the session events that update the screen size, cursor and
 * screen cache. The host screen update handler and CheckScreenChanged both refresh _screenCache.
 * GetScreen, WaitScreenReady and the ScreenChanged event read that cache rather than the live
 * display. Most session calls store their result in the shared _res field. Some helpers, such as
 * CheckSetFieldResult, read _res after the caller has set it, so nothing may overwrite _res
 * between those two steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Turbosoft.TTermCore;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Native;
using UiPath.Terminal.Service;
using UiPath.Terminal.View;

namespace UiPath.Terminal
{
    /// <summary>
    /// TTermCore based implementation of <see cref="ITerminalClient"/>.
    /// </summary>
    public class UiPathTerminalTT : ITerminalClient
    {
        /// <summary>
        /// Matches each character from U+007F through U+009F.
        /// ReplaceUnprintableCharactersFromString replaces each match with '?', so every field text
        /// keeps its length.
        /// </summary>
        private static readonly Regex _compiledUnicodeRegex = new(@"[\u007F-\u009F]", RegexOptions.Compiled);

        /// <summary>
        /// Written to the "KeepAlive" property for telnet and to the "KeepAliveTime" property for
        /// SSH, as the same raw value. The session interprets the unit.
        /// </summary>
        readonly static int KEEP_ALIVE_INTERVAL = 180;
        /// <summary>
        /// Timeout handed to WaitKbEnabled after typing on 5250 screens and in CheckScreenChanged.
        /// Its unit is whatever Utils.WaitUntilConditionOrTimeout uses.
        /// </summary>
        readonly static int WAIT_KB = 3000;
        /// <summary>
        /// Passed to Thread.Sleep, so this is a pause of 5 milliseconds before SendKeys starts
        /// waiting for a 5250 keyboard to unlock.
        /// </summary>
        readonly static int DELAY_5250 = 5;
        /// <summary>
        /// Value written to "ScreenSize.Mode" when a VT model number has a tens digit above zero.
        /// </summary>
        readonly static int SCREEN_SIZE_48_132 = 5;

        /// <summary>
        /// Resolved against the directory of the TTermCore assembly, giving a folder two levels
        /// above it. The same path is used as both arguments of the TTermMgr constructor.
        /// </summary>
        private const string PROFILE_RELATIVE_PATH = "..\\..\\tools\\tterm\\profile";

        /// <summary>
        /// Last non-blank screen text, stored row by row with no separators, so character i sits at
        /// row i / _screenWidth and column i % _screenWidth. Empty until the first host screen
        /// update arrives, and WaitScreenReady refuses to wait while it is empty.
        /// </summary>
        private string _screenCache = string.Empty;
        // Each read-and-store of _screenCache holds it, so an older screen is never stored last.
        private readonly object _screenCacheLock = new object();

        private TTermMgr _ttMgr;
        private TTSession _ttSession;
        /// <summary>
        /// Result of the most recent session call. It is shared across methods: Connect tests it
        /// after the comms switch, and CheckSetFieldResult tests the value left by SetField's
        /// write.
        /// </summary>
        private TTResult _res;
        // Typed object and used only in ShowView/ReleaseView, so the class loads without WPF.
        private object _view;
        /// <summary>
        /// Set when the session reports Connected and again on every image size change.
        /// GetScreenText multiplies width by height to get the read length, and GetScreen and
        /// ConvertField divide by the width to turn offsets into rows.
        /// </summary>
        private int _screenWidth;
        private int _screenHeight;
        private TerminalType _terminalType;

        /// <summary>
        /// Credentials are read only in the SSH branch of Connect. A null user or password makes
        /// that branch return SshAuthenticationFailed.
        /// </summary>
        private string _sshUser;
        private SecureString _sshPassword;


        public event ScreenChangedEventHandler ScreenChanged;
        public event FieldChangedEventHandler FieldChanged;
        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        /// <summary>
        /// The empty accessors discard every subscription, and the class never raises this event.
        /// </summary>
        public event ControlKeyReceivedEventHandler ControlKeyReceived { add { } remove { } }
        public event TerminalErrorEventHandler TerminalErrorRaised;

        /// <summary>
        /// False before Connect has created a session, so callers can test it at any time without a
        /// null check.
        /// </summary>
        public bool Connected => _ttSession != null && _ttSession.GetConnectState() == CommConnectState.Connected;

        public UiPathTerminalTT(string sshUser, SecureString sshPassword)
        {
            _sshPassword = sshPassword;
            _sshUser = sshUser;
        }

        #region ITerminalClient implementation

        /// <summary>
        /// Order matters here. The comms module, host, port, emulation, encryption and LU name must
        /// all be set before SessionStart, and the code page must be set before CommConnect. Event
        /// handlers are attached only after a successful connect. Each early failure returns a
        /// result code rather than throwing. An exception anywhere raises Disconnected with Error
        /// and returns Error.
        /// </summary>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            Log.Instance.Trace("UiPathTerminal.Connect");

            // Subscribers see Connecting before any work is done. The later Connected event comes
            // from Emulator_ConnectionChanged, not from this method.
            RaiseConnectionChanged(ConnectionStatus.Connecting, TerminalResultCode.Success);
            try
            {
                NativeLoader.Init();

                // The assembly location is turned into a file path through Uri.LocalPath before
                // its directory is taken and the relative profile path is appended.
                String configPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(TTermMgr).Assembly.Location).LocalPath),
                    PROFILE_RELATIVE_PATH));

                //init config path
                _ttMgr = new TTermMgr(configPath, configPath);
                // A new manager and session are created on every call. The old ones are disposed
                // only in Disconnect.
                _ttSession = _ttMgr.CreateSession();

                // Only the SetCommsModule calls assign _res in this switch. The property calls go
                // through TTermErrorHandling, which raises an error event but does not stop the
                // flow. So the _res check after the switch tests only the module selection.
                switch (connectionData.ConnectionProtocol)
                {
                    case TTermCommunicationType.TELNET:
                        TTermErrorHandling(_res = _ttSession.SetCommsModule("telnet"), "SetCommsModule");
                        TTermErrorHandling(_ttSession.PropSetValue("KeepAlive", KEEP_ALIVE_INTERVAL), "EnableKeepAlive");
                        break;
                    case TTermCommunicationType.SSH:
                        TTermErrorHandling(_res = _ttSession.SetCommsModule("ssh"), "SetCommsModule");
                        // With "Comms.PasswordReqd" off, the username and password below are
                        // written into the session as properties. Before that, a null user or null
                        // password ends Connect with SshAuthenticationFailed.
                        TTermErrorHandling(_ttSession.PropSetValue("Comms.PasswordReqd", false), "PasswordReqd");

                        // check required parameters
                        if (_sshUser == null || _sshPassword == null) return TerminalResultCode.SshAuthenticationFailed;

                        TTermErrorHandling(_ttSession.PropSetValue("Comms.Username", _sshUser), "PropSetValue");
                        // The SecureString is copied into unmanaged memory and read back as a
                        // managed string. The unmanaged buffer is then zeroed and freed, and the
                        // managed string is handed to "Comms.Password".
                        IntPtr securePasswordAsPointer = Marshal.SecureStringToGlobalAllocUnicode(_sshPassword);
                        string strPasswordInClearTextStringVal = Marshal.PtrToStringUni(securePasswordAsPointer);
                        Marshal.ZeroFreeGlobalAllocUnicode(securePasswordAsPointer);
                        TTermErrorHandling(_ttSession.PropSetValue("Comms.Password", strPasswordInClearTextStringVal), "PropSetValue");
                        TTermErrorHandling(_ttSession.PropSetValue("KeepAliveTime", KEEP_ALIVE_INTERVAL), "EnableKeepAlive");
                        break;
                    case TTermCommunicationType.HPVT:
                        TTermErrorHandling(_res = _ttSession.SetCommsModule("hpvt"), "SetCommsModule");
                        break;
                }

                // For a protocol with no case above, _res still holds whatever the last session
                // call left in it.
                if (_res != TTResult.Ok)
                {
                    Log.Instance.Error("UiPathTerminal.Connect Error setting comms module {0}", _res);
                    return TerminalResultCode.InvalidConnectionData;
                }

                // The port is written as a string, so a port of 23 becomes "23".
                _ttSession.Host = connectionData.Host;
                _ttSession.Port = connectionData.Port.ToString();

                //emulation type
                SetEmulationType(connectionData);
                //encryption method to be used
                SetEncryptionMethod(connectionData);

                // The LU name is written under two property names, and only for 3270 and 5250
                // emulation. _terminalType was set by SetEmulationType just above, so this test
                // depends on that call running first.
                if (!string.IsNullOrEmpty(connectionData.LuName)
                && (_terminalType == TerminalType.Terminal3270 || _terminalType == TerminalType.Terminal5250))
                {
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.LUname", connectionData.LuName), "Comms.LUname");
                    TTermErrorHandling(_ttSession.PropSetValue("LUname", connectionData.LuName), "LUname");
                }
                //do not start the session automatically
                _res = _ttSession.PropSetValue("AutoConnect", false);

                // start session and connect
                _res = _ttSession.SessionStart();
                if (_res != TTResult.Ok)
                {
                    Log.Instance.Error("UiPathTerminal.Connect Error starting session {0}", _res);
                    return TerminalResultCode.InvalidConnectionData;
                }
                // The encoding name is mapped by GetEncoding, which falls back to the IBM037
                // value. The result of this property write is overwritten by CommConnect on the
                // next line without being checked.
                _res = _ttSession.PropSetValue("DBCSPrimaryCodePage", GetEncoding(connectionData.InternalEncoding));
                // OkWarning is treated as success, just as Ok is.
                _res = _ttSession.CommConnect();

                if (_res != TTResult.Ok && _res != TTResult.OkWarning)
                {
                    Log.Instance.Error("UiPathTerminal.Connect Error connecting to host {0}", _res);
                    return TerminalResultCode.InvalidConnectionData;
                }

                // The view is shown only in Play mode and only when ShowTerminal is set. ShowView
                // queues the work on the dispatcher, so the window may appear after Connect has
                // returned.
                if (connectionData.ShowTerminal && connectionData.Mode == ConnectionMode.Play)
                {
                    ShowView(connectionData);
                }
                //register events
                _ttSession.ConnectStateEvent += new EventHandler<ConnectStateEventArgs>(Emulator_ConnectionChanged);
                // ScreenImageChanged fills _screenCache, and ScreenResolutionChanged keeps the
                // width and height used for every offset calculation in sync with the host.
                _ttSession.HostScreenUpdateEvent += new EventHandler<HostScreenUpdateEventArgs>(ScreenImageChanged);
                _ttSession.CursorMovedEvent += new EventHandler<CursorMovedEventArgs>(Emulator_CursorLocationChanged);
                _ttSession.ErrorEvent += new EventHandler<Turbosoft.TTermCore.ErrorEventArgs>(TTermErrorRaised);
                _ttSession.ImageSizeChangedEvent += new EventHandler<ImageSizeChangedEventArgs>(ScreenResolutionChanged);

                Log.Instance.Trace("UiPathTerminal.Connect - Exit");

                return TerminalResultCode.Success;
            }
            catch (Exception e)
            {
                // Only e.Message is logged; the stack trace is dropped.
                Log.Instance.Error("UiPathTerminal.Connect Error connecting terminal: {0}", e.Message);
                RaiseConnectionChanged(ConnectionStatus.Disconnected, TerminalResultCode.Error);
                return TerminalResultCode.Error;
            }
        }
        

        /// <summary>
        /// Releases the view, then disconnects, shuts down and disposes the session and manager, in
        /// that order. Any exception is only logged. Disconnected with Success is raised and
        /// Success is returned on every path, including when no session was ever created.
        /// </summary>
        public TerminalResultCode Disconnect()
        {
            var status = ConnectionStatus.Disconnected;
            TerminalResultCode resCode = TerminalResultCode.Success;
            try
            {
                if (_view != null)
                {
                    ReleaseView();
                }
                // The manager is disposed only inside this check, so it is left alone when no
                // session exists.
                if (_ttSession != null)
                {
                    _ttSession.CommDisconnect();
                    _ttSession.SessionShutdown();
                    _ttSession.Dispose();
                    _ttMgr.Dispose();
                }

            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.Disconnect Error closing emulator: {0}", e.Message);
            }
            RaiseConnectionChanged(status, resCode);
            return resCode;
        }

        /// <summary>
        /// NoInlining keeps the TerminalView type out of any caller's compiled code. WPF types are
        /// then resolved only when this method itself first runs, which goes with _view being typed
        /// as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowView(ConnectionData connectionData)
        {
            // BeginInvoke queues the window creation on the application's UI thread and returns at
            // once. _view stays null until the dispatcher runs the lambda. Application.Current
            // must exist, or this call throws inside Connect's try block.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var view = new UiPath.Terminal.View.TerminalView(this, string.Format("{0}: {1}", Properties.UiPath_Terminal.ViewTitleConnection, connectionData.Host));
                _view = view;
                view.Show();
                view.Activate();
            }));
        }

        /// <summary>
        /// Also NoInlining, for the same reason as ShowView. The cast to TerminalView and the
        /// clearing of _view both happen later on the UI thread, so _view can still be non-null
        /// right after Disconnect returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseView()
        {
            //we are on another thread, cannot make ui references
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((UiPath.Terminal.View.TerminalView)_view).Release();
                _view = null;
            }));
        }

        /// <summary>
        /// Reads width times height characters from the display origin. For example, 24 rows of 80
        /// columns gives a 1920-character read. On any final failure it raises ErrorGetScreen and
        /// returns an empty string, which callers treat as no screen.
        /// </summary>
        private string GetScreenText()
        {
            char[] resultCharacterData;
            // _screenHeight may be one less than the image height, because 3270 and 5250 drop a
            // row on connect. So this first read can cover fewer rows than the display holds.
            _res = _ttSession.DispReadText(0, 0, _screenWidth * _screenHeight, out resultCharacterData);
            // InvalidLength means the stored size no longer fits the display. The size is fetched
            // again from the image info and the read is retried with the full image area. The
            // stored width and height are not updated here.
            if (_res == TTResult.InvalidLength)
            {
                //implies invalid screen size, we could update the screen 
                //and then try to retrieve the data again
                Log.Instance.Warn("UiPathTerminal.GetScreenText invalid screen size");
                ScreenImageInfo screenInfo;
                _res = _ttSession.DispGetImageInfo(out screenInfo);
                if (_res == TTResult.Ok)
                {
                    _res = _ttSession.DispReadText(0, 0, screenInfo.width * screenInfo.height, out resultCharacterData);
                }
            }
            // This tests the result of whichever read or image-info call ran last, so a failed
            // size query also ends here.
            if (_res != TTResult.Ok)
            {
                Log.Instance.Error("UiPathTerminal.GetScreenText error: {0}", _res);
                RaiseError(TerminalResultCode.ErrorGetScreen);
                return string.Empty;
            }
            // An empty array and a failed read both give string.Empty, so callers cannot tell them
            // apart.
            if (resultCharacterData.Length == 0) return string.Empty;
            return new string(resultCharacterData);
        }

        /// <summary>
        /// Builds the screen from _screenCache, not from a fresh read. Colors and attributes are
        /// read for the cache length and split into runs. Each run becomes one field. The cursor is
        /// 1-based. If the color or attribute read fails, it returns null. An exception returns the
        /// partly filled ScreenData without setting Error to Success.
        /// </summary>
        public ScreenData GetScreen()
        {
            Log.Instance.Trace("UiPathTerminal.GetScreen");

            // The text is taken from the cache as it stands now. A later update can replace the
            // cache while the rest of this method runs, because the cache lock is not held here.
            ScreenData screenData = new ScreenData()
            {
                RawText = this._screenCache
            };

            try
            {
                List<UiPath.Terminal.Data.TerminalField> fields = new List<UiPath.Terminal.Data.TerminalField>();

                Color[] fgColors, bgColors;
                // Both reads start at the origin and use the cache length, so index i in the
                // color, attribute and character arrays all refer to the same screen cell.
                _res = _ttSession.DispReadColors(0, 0, this._screenCache.Length, out fgColors, out bgColors);
                if (_res != TTResult.Ok) { RaiseError(TerminalResultCode.TTermReadColorAttrsError); return null; }

                uint[] attributes;
                _res = _ttSession.DispReadAttrs(0, 0, this._screenCache.Length, out attributes);
                if (_res != TTResult.Ok) { RaiseError(TerminalResultCode.TTermReadAttributesError); return null; }

                //extract the fields
                //first character of the field label is he begining of the field
                char[] contentChars = this._screenCache.ToCharArray();
                // The outer loop starts a run at each position, and the inner loop extends it
                // while the next cell has the same foreground color and attribute word. Background
                // colors are not compared. For example, with width 80, a run from offset 165
                // through 172 becomes a field at row 2, column 5 (0-based) of length 8.
                for (int pos = 0; pos < contentChars.Length; pos++)
                {
                    // Adjacent runs never overlap. After the inner loop stops at the run's last
                    // cell, the outer loop's pos++ moves to the first cell of the next run.
                    int startPos = pos;
                    // extend the field while color and attributes stay the same
                    for (; pos < contentChars.Length - 1 &&
                        fgColors[pos] == fgColors[pos + 1] &&
                        attributes[pos] == attributes[pos + 1]; pos++) ;

                    //end of field;
                    int endPos = pos;
                    // Row and column are 0-based here. ConvertField adds one to each.
                    int row = startPos / _screenWidth;
                    int col = startPos % _screenWidth;
                    int len = endPos - startPos + 1;
                    // The default field attribute is 1, which ConvertField reads as Protected. A
                    // run therefore counts as protected unless the emulator reports a field
                    // starting at or before it.
                    UInt32 fieldAttribs = 1;
                    EmFieldInfo fieldInfo;
                    _res = _ttSession.EmGetFieldAt(row, col, out fieldInfo);
                    // The emulator's field is used only if it begins at or before the run's start.
                    // This stops a field that starts later from lending its attributes to the text
                    // before it.
                    if (_res == TTResult.Ok && startPos >= (fieldInfo.row * _screenWidth + fieldInfo.col))
                    {
                        fieldAttribs = fieldInfo.fldAttr;
                    }
                    // Attributes and color come from the first cell of the run. All cells in the
                    // run share them, except possibly the background.
                    fields.Add(ConvertField(row, col, len, new string(contentChars, startPos, len), attributes[startPos], fieldAttribs, fgColors[startPos]));
                }
                // Every position belongs to some run, so the list is non-empty whenever the cache
                // is non-empty. The line-by-line branch below runs only when the cached text is
                // empty.
                if (fields.Count > 0)
                    screenData.Fields = fields.ToArray();
                else //IBM VT mode has no fields
                {
                    // One read-only field per row, each spanning the full screen width, in green.
                    screenData.Fields = new UiPath.Terminal.Data.TerminalField[this._screenHeight];

                    for (int row = 0; row < this._screenHeight; row++)
                    {
                        UiPath.Terminal.Data.TerminalField field = new UiPath.Terminal.Data.TerminalField();
                        LineData line = null;
                        // GetLineData fills the line by ref. The next line assumes it is non-null
                        // and has a chars array.
                        this._ttSession.GetLineData(row, ref line);

                        String text = new String(line.chars);
                        field.RowStart = row + 1;
                        field.ColStart = 1;
                        var len = text.Length;
                        field.RowEnd = field.RowStart;
                        field.ColEnd = this._screenWidth;
                        field.Text = text;
                        field.Length = len;
                        field.Protected = true;
                        field.Visible = true;
                        field.ForegroundColor = System.Drawing.Color.Green.ToArgb();

                        screenData.Fields[row] = field;
                    }
                }

                ScreenPosition position = null;
                _ttSession.DispGetCursorPos(out position);

                // The session reports the cursor 0-based. For example, a position of (0, 0)
                // becomes row 1, column 1.
                screenData.Cursor = new CursorPosition(position.row + 1, position.col + 1);
                screenData.Size = new ScreenSize(_screenHeight, _screenWidth);
                screenData.Error = TerminalResultCode.Success;
            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.GetScreen res = {0}, error: {1}", _res, e.Message);
                RaiseError(TerminalResultCode.ErrorGetScreen);
            }
            Log.Instance.Trace("UiPathTerminal.GetScreen - Exit");
            return screenData;
        }

        /// <summary>
        /// Takes 1-based coordinates and reads one cell. Any failure, or a result that is not
        /// exactly one color, raises TTermReadColorAttrsError and returns Black.
        /// </summary>
        public System.Drawing.Color GetColorAtPosition(int row, int column)
        {
            Color[] fgColors, bgColors;
            _res = _ttSession.DispReadColors(row - 1, column - 1, 1, out fgColors, out bgColors);
            if (_res != TTResult.Ok || fgColors.Length != 1)
            {
                RaiseError(TerminalResultCode.TTermReadColorAttrsError);
                return System.Drawing.Color.Black;
            }
            return ConvertToSystemColor(fgColors[0]);
        }

        public TerminalResultCode MoveCursor(int row, int column)
        {
            // Only the lower bound is checked here. Positions past the screen edge are left for
            // DispSetCursorPos to reject, which then yields ErrorMoveCursor.
            if (row < 1 || column < 1) return TerminalResultCode.ErrorMoveCursor;

            try
            {
                _res = _ttSession.DispSetCursorPos(row - 1, column - 1);
                if (_res != TTResult.Ok)
                {
                    Log.Instance.Error("UiPathTerminal.MoveCursor error: {0}", _res);
                    return TerminalResultCode.ErrorMoveCursor;
                }
                return TerminalResultCode.Success;
            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.MoveCursor error: {0}", e.Message);
            }

            return TerminalResultCode.ErrorMoveCursor;
        }

        /// <summary>
        /// Only RowStart and ColStart of the criteria are used. They are 1-based and converted to
        /// 0-based. actualText is set to the requested text on success, not read back from the
        /// screen.
        /// </summary>
        public TerminalResultCode SetField(UiPath.Terminal.Data.TerminalField criteria, string text, out string actualText)
        {
            Log.Instance.Trace("UiPathTerminal.SetField");
            actualText = string.Empty;

            try
            {
                int col = criteria.ColStart - 1;
                int row = criteria.RowStart - 1;
                // In 3270 the text is written straight into the emulator's field buffer at the
                // position. The other emulations move the cursor and then type the text as a key
                // macro.
                if (_terminalType == TerminalType.Terminal3270)
                {
                    _res = _ttSession.EmWriteText(row, col, text);
                    return CheckSetFieldResult(text, out actualText, row, col);
                }
                // If the cursor cannot be moved, nothing is typed and the method falls through to
                // ErrorSetField.
                _res = _ttSession.DispSetCursorPos(row, col);
                if (_res != TTResult.Ok)
                {
                    Log.Instance.Error("UiPathTerminal.SetField DispSetCursorPos error: {0}", _res);
                }
                else
                {
                    // With backquote embeds enabled, backquoted sequences in the text are parsed
                    // as macro embeds rather than typed as plain characters.
                    _res = _ttSession.InsertKeyMacroAsync(text, MacroParserOptions.EnableBackquoteEmbeds | MacroParserOptions.KeyMacrosOnly | MacroParserOptions.AllowZeroDelay);
                    return CheckSetFieldResult(text, out actualText, row, col);
                }
            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.SetField error: {0}", e.Message);
            }
            return TerminalResultCode.ErrorSetField;
        }

        /// <summary>
        /// Always throws, so callers of this client must wait by other means, such as
        /// WaitScreenReady.
        /// </summary>
        public TerminalResultCode WaitText(UiPath.Terminal.Data.TerminalField criteria, string text, bool matchCase, int timeout)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An empty string returns Success without touching the session. After typing, the keyboard
        /// state decides the result. Text containing both braces is treated as holding a key macro
        /// and triggers a screen-change check. Other text raises FieldChanged for the cells where
        /// typing began.
        /// </summary>
        public TerminalResultCode SendKeys(string keys)
        {
            Log.Instance.Trace("UiPathTerminal.SendKeys");

            if (keys.Length == 0) return TerminalResultCode.Success;
            try
            {
                // The cursor is captured before typing, so the FieldChanged event describes the
                // field where the keys were entered, not where the cursor ends up.
                _ttSession.DispGetCursorPos(out ScreenPosition fieldPosition);
                _res = _ttSession.InsertKeyMacroAsync(keys, MacroParserOptions.EnableBackquoteEmbeds | MacroParserOptions.KeyMacrosOnly | MacroParserOptions.AllowZeroDelay);
                if (_res == TTResult.Ok)
                {
                    // DoEvents lets the session process the queued macro and any host response
                    // before the keyboard state is read.
                    _ttSession.DoEvents();
                    // 5250 gets a 5 ms pause and then up to WAIT_KB of waiting. The result of
                    // WaitKbEnabled is ignored; the keyboard state read just below decides the
                    // outcome.
                    if (_terminalType == TerminalType.Terminal5250)
                    {
                        Thread.Sleep(DELAY_5250);
                        WaitKbEnabled(WAIT_KB);
                    }

                    KeyboardState keyboardState = default;
                    _ttSession.EmGetKeyboardState(ref keyboardState);
                    if (keyboardState != KeyboardState.Unlocked)
                        return TerminalResultCode.KeyboardLocked;

                    // The test only checks that both characters appear somewhere. For example,
                    // "abc{Enter}" takes the screen-check path, while "abc" raises FieldChanged at
                    // the starting cursor with length 3.
                    if (keys.Contains("{") && keys.Contains("}"))
                    {
                        CheckScreenChanged();
                        return TerminalResultCode.Success;
                    }
                    FireFieldChangedEvent(fieldPosition.row, fieldPosition.col, keys);
                    return TerminalResultCode.Success;
                }
                Log.Instance.Error("UiPathTerminal.SendKeys error: {0}", _res);
            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.SendKeys error: {0}", e.Message);
            }
            return TerminalResultCode.ErrorSendKeys;
        }

        /// <summary>
        /// Uses the blocking InsertKeyMacro rather than the async one. An unsupported key makes
        /// GetControlKeyCode throw NotSupportedException, which is caught here and turned into
        /// ErrorSendKeys.
        /// </summary>
        public TerminalResultCode SendControlKey(ControlKey key)
        {
            Log.Instance.Trace("UiPathTerminal.SendControlKey({0})", key);
            try
            {
                // The same macro parser options as SendKeys, so the brace names from
                // GetControlKeyCode are parsed as key names.
                _res = _ttSession.InsertKeyMacro(GetControlKeyCode(key), MacroParserOptions.EnableBackquoteEmbeds | MacroParserOptions.KeyMacrosOnly | MacroParserOptions.AllowZeroDelay);
                if (_res == TTResult.Ok)
                {
                    CheckScreenChanged();

                    return TerminalResultCode.Success;
                }
                Log.Instance.Error("UiPathTerminal.SendControlKey error: {0}", _res);
            }
            catch (Exception e)
            {
                Log.Instance.Error("UiPathTerminal.SendControlKey error: {0}", e.Message);
            }
            return TerminalResultCode.ErrorSendKeys;
        }

        public TerminalResultCode WaitScreenReady(int timeout)
        {
            Log.Instance.Trace("UiPathTerminal.WaitScreenReady({0})", timeout);

            // An empty cache means no non-blank screen has arrived yet, so there is nothing to
            // wait on.
            if (string.IsNullOrEmpty(_screenCache)) return TerminalResultCode.ErrorWaitReady;

            return WaitKbEnabled(timeout);
        }

        /// <summary>
        /// Polls IsKeyboardUnlocked until it returns true or the timeout passes, then reads the
        /// keyboard state once more. A locked keyboard at that point gives KeyboardLocked even if
        /// the wait succeeded. A timed-out wait stays InternalTimeout even if the keyboard unlocks
        /// just after.
        /// </summary>
        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            Log.Instance.Trace("UiPathTerminal.WaitKbEnabled({0})", timeout);

            var res = TerminalResultCode.InternalTimeout;

            try
            {
                // IsKeyboardUnlocked also requires Connected, so a dropped connection keeps this
                // waiting until the timeout.
                var wait = Helpers.Utils.WaitUntilConditionOrTimeout(IsKeyboardUnlocked, timeout);
                if (wait)
                    res = TerminalResultCode.Success;

                // An exception here is only logged, and the method returns whatever res held at
                // that moment.
                KeyboardState keyboardState = default;
                _ttSession.EmGetKeyboardState(ref keyboardState);
                if (keyboardState != KeyboardState.Unlocked)
                    res = TerminalResultCode.KeyboardLocked;
            }
            catch (Exception e)
            {
                Log.Instance.Error("WaitKbEnabled error: {0}", e.Message);
            }
            Log.Instance.Trace("UiPathTerminal.WaitKbEnabled - exit: {0}", res);
            return res;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Runs on the session's event callback. Whitespace-only reads are ignored, so the cache
        /// keeps the last screen with content and no ScreenChanged is raised for them.
        /// </summary>
        private void ScreenImageChanged(object sender, HostScreenUpdateEventArgs e)
        {
            Log.Instance.Trace("UiPathTerminal.ScreenImageChanged");

            if (this.Connected)
            {
                try
                {
                    // The read and the store happen under one lock with CheckScreenChanged. This
                    // keeps the two writers from storing screens out of order.
                    lock (_screenCacheLock)
                    {
                        string screenText = this.GetScreenText();
                        // Returning inside the lock also skips RaiseScreenChanged. GetScreenText
                        // failures return an empty string and also end here.
                        if (screenText.Trim().Length == 0) return;
                        this._screenCache = screenText;
                    }
                    // Raised outside the lock. Subscribers get a ScreenData built by GetScreen
                    // from the cache as it is when they are called.
                    RaiseScreenChanged();
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("UiPathTerminal.ScreenImageChanged error: {0}", ex.Message);
                    RaiseError(TerminalResultCode.ErrorGetScreen);
                }
            }
            Log.Instance.Trace("UiPathTerminal.ScreenImageChanged - Exit");
        }

        /// <summary>
        /// Both dimensions are copied as reported, including for 3270 and 5250, where the connect
        /// handler stores one row fewer.
        /// </summary>
        private void ScreenResolutionChanged(object sender, ImageSizeChangedEventArgs e)
        {
            Log.Instance.Trace("UiPathTerminal.ScreenResolutionChanged rows: {0} cols: {1}", e.height, e.width);
            this._screenHeight = e.height;
            this._screenWidth = e.width;
        }

        private void TTermErrorRaised(object sender, Turbosoft.TTermCore.ErrorEventArgs e)
        {
            Log.Instance.Error("UiPathTerminal error {0} raised. Error message: {1}. {2}", e.errorNumber, e.errorMessage, e.extraInformation);
            // The session's error number is passed through as a result code when a member with the
            // same numeric value exists. Otherwise UnknownError is raised. For example, a number
            // with no matching member becomes UnknownError.
            if (Enum.IsDefined(typeof(TerminalResultCode), (int)e.errorNumber))
            {
                RaiseError((TerminalResultCode)e.errorNumber);
            }
            else RaiseError(TerminalResultCode.UnknownError);
        }

        /// <summary>
        /// Maps the four session connect states onto the client's statuses. Any other state is
        /// ignored.
        /// </summary>
        private void Emulator_ConnectionChanged(object sender, ConnectStateEventArgs e)
        {
            Log.Instance.Trace("UiPathTerminal.Emulator Connection changed: {0}", e.state);

            if (e.state == CommConnectState.Connected)
            {
                ScreenImageInfo image;
                // The screen size is taken only when the connection comes up. Later size changes
                // arrive through ScreenResolutionChanged.
                _ttSession.DispGetImageInfo(out image);
                _screenHeight = image.height;
                // For 3270 and 5250 the stored height is one less than the image height. For
                // example, an image of 25 rows gives a _screenHeight of 24, and reads and
                // row-based fields cover those 24 rows.
                if ((_terminalType == TerminalType.Terminal3270) ||
                      (_terminalType == TerminalType.Terminal5250))
                    _screenHeight--;
                _screenWidth = image.width;

                RaiseConnectionChanged(ConnectionStatus.Connected, TerminalResultCode.Success);
            }
            else if (e.state == CommConnectState.Disconnected)
            {
                RaiseConnectionChanged(ConnectionStatus.Disconnected, TerminalResultCode.Success);
            }
            else if (e.state == CommConnectState.Connecting)
            {
                RaiseConnectionChanged(ConnectionStatus.Connecting, TerminalResultCode.Success);
            }
            else if (e.state == CommConnectState.Disconnecting)
            {
                RaiseConnectionChanged(ConnectionStatus.Disconnecting, TerminalResultCode.Success);
            }
        }

        /// <summary>
        /// Cursor has been moved to some new location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Emulator_CursorLocationChanged(object sender, CursorMovedEventArgs e)
        {
            UpdateCursor(e.row + 1, e.col + 1);
        }

        /// <summary>
        /// The row and column arrive already 1-based. With raiseEvent false, or with no
        /// subscribers, nothing happens.
        /// </summary>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            if (raiseEvent && CursorChanged != null)
                CursorChanged(this, new Events.CursorChangedEventArgs(new CursorPosition() { Row = row, Column = column }));
        }

        /// <summary>
        /// Event raiser for connection chaned
        /// </summary>
        /// <param name="status"></param>
        /// <param name="error"></param>
        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            if (this.ConnectionChanged != null)
            {
                this.ConnectionChanged(this, new Events.ConnectionChangedEventArgs(status, error));
            }
        }
        /// <summary>
        /// Event raiser for screen changed
        /// </summary>
        private void RaiseScreenChanged()
        {
            // GetScreen can return null when a color or attribute read fails, and the event then
            // carries that null.
            ScreenChanged?.Invoke(this, new Events.ScreenChangedEventArgs(this.GetScreen()));
        }
        /// <summary>
        /// Event raiser for error raised
        /// </summary>
        /// <param name="result"></param>
        private void RaiseError(TerminalResultCode result)
        {
            // Every failure path in this class reports through this one event, often alongside a
            // logged message.
            TerminalErrorRaised?.Invoke(this, new Events.TerminalErrorEventArgs(result));
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// After setting the value for one field, check if any error has occored with the keyboard or screen content
        /// </summary>
        /// <param name="text"></param>
        /// <param name="actualText"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        private TerminalResultCode CheckSetFieldResult(string text, out string actualText, int row, int col)
        {
            // Reads the shared _res, which must still hold the result of the write or macro call
            // made by SetField just before. The row and column are 0-based and go on to
            // FireFieldChangedEvent.
            actualText = string.Empty;
            if (_res == TTResult.Ok)
            {
                // As in SendKeys, events are pumped and 5250 waits for the keyboard before the
                // state is read. The wait's own result is not used.
                _ttSession.DoEvents();
                if (_terminalType == TerminalType.Terminal5250)
                    WaitKbEnabled(WAIT_KB);

                KeyboardState keyboardState = default;
                _ttSession.EmGetKeyboardState(ref keyboardState);
                if (keyboardState != KeyboardState.Unlocked)
                    return TerminalResultCode.KeyboardLocked;

                FireFieldChangedEvent(row, col, text);
                // On success the requested text is reported as the actual text. The screen is not
                // read back.
                actualText = text;

                return TerminalResultCode.Success;
            }
            else
            {
                Log.Instance.Error("UiPathTerminal.SetField CheckSetFieldResult error: {0}", _res);
            }
            return TerminalResultCode.ErrorSetField;
        }

        /// <summary>
        /// A failure is logged and raised as TTermEmulationModeError, but Connect carries on with
        /// the remaining properties.
        /// </summary>
        private void SetEmulationMode(string emulation)
        {
            _res = _ttSession.SetEmModule(emulation);
            if (_res == TTResult.Ok) return;
            Log.Instance.Error("UiPathTerminal.SetEmulationMode Error {0}", _res);
            RaiseError(TerminalResultCode.TTermEmulationModeError);
        }

        private void SetVtOperatingMode(int termId)
        {
            int operatingMode = (int)TTermOperatingMode.VT100;
            // Only the value equal to the VT420 id selects the VT400 operating mode; every other
            // value selects VT100. The caller passes TerminalModel % 10, so model 14 and model 4
            // choose the same mode.
            if (termId == (int)TTVtTermId.VT420) operatingMode = (int)TTermOperatingMode.VT400;
            _res = _ttSession.PropSetValue("OperatingMode", operatingMode);
            if (_res == TTResult.Ok) return;
            Log.Instance.Error("UiPathTerminal.SetVtOperatingMode Error {0}", _res);
            RaiseError(TerminalResultCode.TTermOperatingModeError);
        }

        /// <summary>
        /// Set the VT terminal id and, for wide models, the 48 x 132 screen size
        /// </summary>
        /// <param name="termId"></param>
        private void SetVtTerminalId(TTVtTermId termId)
        {
            // The units digit of the model number is the terminal id, and the tens digit marks a
            // wide model. For example, model 13 gives TermID 3 and turns on the 48 by 132 mode,
            // while model 3 gives TermID 3 at the default size.
            _res = _ttSession.PropSetValue("TermID", ((int)termId) % 10);
            if (_res != TTResult.Ok)
            {
                Log.Instance.Error("UiPathTerminal.SetVtTerminalId Error {0}", _res);
                RaiseError(TerminalResultCode.TTermOperatingModeError);
            }

            // Integer division: any model of 10 or more counts as wide.
            if (((int)termId) / 10 > 0)
                //set 48 lines x 132 characters mode
                TTermErrorHandling(_ttSession.PropSetValue("ScreenSize.Mode", SCREEN_SIZE_48_132), "ScreenSize");
        }

        /// <summary>
        /// Maps the emulator's palette onto System.Drawing colors. Several emulator colors share
        /// one result, such as Green and BrightGreen both giving LightGreen.
        /// </summary>
        private static System.Drawing.Color ConvertToSystemColor(Color color)
        {
            switch (color)
            {
                case Color.Black: return System.Drawing.Color.Black;
                case Color.Blue: return System.Drawing.Color.DarkBlue;
                case Color.BrightBlue: return System.Drawing.Color.DodgerBlue;
                case Color.BrightCyan: return System.Drawing.Color.Turquoise;
                case Color.BrightGreen: return System.Drawing.Color.LightGreen;
                case Color.BrightMagenta: return System.Drawing.Color.Magenta;
                case Color.BrightPurple: return System.Drawing.Color.Magenta;
                case Color.BrightYellow: return System.Drawing.Color.Yellow;
                case Color.Cyan: return System.Drawing.Color.Cyan;
                case Color.Green: return System.Drawing.Color.LightGreen;
                case Color.Grey: return System.Drawing.Color.Gray;
                case Color.LightGrey: return System.Drawing.Color.LightGray;
                case Color.Magenta: return System.Drawing.Color.Magenta;
                case Color.Red: return System.Drawing.Color.Red;
                case Color.White: return System.Drawing.Color.White;
                case Color.Yellow: return System.Drawing.Color.Yellow;
                // Colors not listed above fall back to LightGreen.
                default: return System.Drawing.Color.LightGreen;
            }
        }

        /// <summary>
        /// Get the code for a control key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        private string GetControlKeyCode(ControlKey key)
        {
            // Returns the key macro name for a control key, choosing the spelling that each
            // emulation's macro parser expects. Transmit is Return on VT and Enter elsewhere. Tab
            // and paging use the 5250 names on 5250. The arrows use uppercase names on 3270. Keys
            // not listed throw NotSupportedException.
            switch (key)
            {
                case ControlKey.Transmit:
                    return _terminalType == TerminalType.TerminalVT ? "{Return}" : "{Enter}";
                case ControlKey.Tab:
                    return _terminalType == TerminalType.Terminal5250 ? "{Field Advance (Tab)}" : "{Tab}";
                case ControlKey.BackTab:
                    return _terminalType == TerminalType.Terminal5250 ? "{Field Backspace (Back Tab)}" : "{Back Tab}";
                case ControlKey.Down:
                    return _terminalType == TerminalType.Terminal3270 ? "{DOWN Arrow}" : "{Down arrow}";
                case ControlKey.Up:
                    return _terminalType == TerminalType.Terminal3270 ? "{UP Arrow}" : "{Up arrow}";
                case ControlKey.Right:
                    return _terminalType == TerminalType.Terminal3270 ? "{RIGHT Arrow}" : "{Right arrow}";
                case ControlKey.Left:
                    return _terminalType == TerminalType.Terminal3270 ? "{LEFT Arrow}" : "{Left arrow}";
                case ControlKey.Insert: return "{Insert Mode Toggle}";
                // On VT the first four function keys map to the PF1 to PF4 names. The spacing
                // inside these names is part of the key name and must be kept as written.
                case ControlKey.F1: return _terminalType == TerminalType.TerminalVT ? "{Gold Key   (PF1)}" : "{F1}";
                case ControlKey.F2: return _terminalType == TerminalType.TerminalVT ? "{Page       (PF2)}" : "{F2}";
                case ControlKey.F3: return _terminalType == TerminalType.TerminalVT ? "{Del Word   (PF3)}" : "{F3}";
                case ControlKey.F4: return _terminalType == TerminalType.TerminalVT ? "{Del Char   (PF4)}" : "{F4}";
                case ControlKey.F5: return "{F5}";
                case ControlKey.F6: return "{F6}";
                case ControlKey.F7: return "{F7}";
                case ControlKey.F8: return "{F8}";
                case ControlKey.F9: return "{F9}";
                case ControlKey.F10: return "{F10}";
                case ControlKey.F11: return "{F11}";
                case ControlKey.F12: return "{F12}";
                case ControlKey.F13: return "{F13}";
                case ControlKey.F14: return "{F14}";
                case ControlKey.F15: return "{F15}";
                case ControlKey.F16: return "{F16}";
                case ControlKey.F17: return "{F17}";
                case ControlKey.F18: return "{F18}";
                case ControlKey.F19: return "{F19}";
                case ControlKey.F20: return "{F20}";
                case ControlKey.F21: return "{F21}";
                case ControlKey.F22: return "{F22}";
                case ControlKey.F23: return "{F23}";
                case ControlKey.F24: return "{F24}";
                case ControlKey.PA1: return "{PA1}";
                case ControlKey.PA2: return "{PA2}";
                case ControlKey.PA3: return "{PA3}";
                case ControlKey.Clear: return "{Clear}";
                case ControlKey.Reset: return "{Reset}";
                case ControlKey.Attention: return _terminalType == TerminalType.Terminal5250 ? "{Attention}" : "{ATTN}";
                case ControlKey.BackSpace: return "{Backspace}";
                case ControlKey.Home: return "{Home}";
                case ControlKey.Delete: return "{Delete Char}";
                case ControlKey.PageDown: return _terminalType == TerminalType.Terminal5250 ? "{Roll Up}" : "{Page Down}";
                case ControlKey.PageUp: return _terminalType == TerminalType.Terminal5250 ? "{Roll Down}" : "{Page Up}";
                case ControlKey.EraseEOF: return "{Erase to End of Field}";
                case ControlKey.EraseInput: return "{Erase Input}";
                case ControlKey.Return: return "{Return}";
                case ControlKey.Escape: return "{Escape}";
                case ControlKey.Break: return "{Break}";
                case ControlKey.System: return "{System}";
                case ControlKey.HoldScreen: return "{Hold Screen}";
                case ControlKey.PrevScreen: return "{Prev Screen}";
                case ControlKey.NextScreen: return "{Next Screen}";
                case ControlKey.Ctrl_F1: return "{Ctrl F1}";
                case ControlKey.Ctrl_F10: return "{Ctrl F10}";
                case ControlKey.Ctrl_F11: return "{Ctrl F11}";
                case ControlKey.Ctrl_F12: return "{Ctrl F12}";
                case ControlKey.Ctrl_F2: return "{Ctrl F2}";
                case ControlKey.Ctrl_F3: return "{Ctrl F3}";
                case ControlKey.Ctrl_F4: return "{Ctrl F4}";
                case ControlKey.Ctrl_F5: return "{Ctrl F5}";
                case ControlKey.Ctrl_F6: return "{Ctrl F6}";
                case ControlKey.Ctrl_F7: return "{Ctrl F7}";
                case ControlKey.Ctrl_F8: return "{Ctrl F8}";
                case ControlKey.Ctrl_F9: return "{Ctrl F9}";
                case ControlKey.Shift_F1: return "{Shift F1}";
                case ControlKey.Shift_F10: return "{Shift F10}";
                case ControlKey.Shift_F11: return "{Shift F11}";
                case ControlKey.Shift_F12: return "{Shift F12}";
                case ControlKey.Shift_F2: return "{Shift F2}";
                case ControlKey.Shift_F3: return "{Shift F3}";
                case ControlKey.Shift_F4: return "{Shift F4}";
                case ControlKey.Shift_F5: return "{Shift F5}";
                case ControlKey.Shift_F6: return "{Shift F6}";
                case ControlKey.Shift_F7: return "{Shift F7}";
                case ControlKey.Shift_F8: return "{Shift F8}";
                case ControlKey.Shift_F9: return "{Shift F9}";
                case ControlKey.Alt_F1: return "{Alt F1}";
                case ControlKey.Alt_F10: return "{Alt F10}";
                case ControlKey.Alt_F11: return "{Alt F11}";
                case ControlKey.Alt_F12: return "{Alt F12}";
                case ControlKey.Alt_F2: return "{Alt F2}";
                case ControlKey.Alt_F3: return "{Alt F3}";
                case ControlKey.Alt_F4: return "{Alt F4}";
                case ControlKey.Alt_F5: return "{Alt F5}";
                case ControlKey.Alt_F6: return "{Alt F6}";
                case ControlKey.Alt_F7: return "{Alt F7}";
                case ControlKey.Alt_F8: return "{Alt F8}";
                case ControlKey.Alt_F9: return "{Alt F9}";
                // The Ctrl letter keys use the library's predefined macro strings instead of brace
                // names.
                case ControlKey.Ctrl_A: return TTKeyMacro.CTRL_A;
                case ControlKey.Ctrl_B: return TTKeyMacro.CTRL_B;
                case ControlKey.Ctrl_C: return TTKeyMacro.CTRL_C;
                case ControlKey.Ctrl_D: return TTKeyMacro.CTRL_D;
                case ControlKey.Ctrl_E: return TTKeyMacro.CTRL_E;
                case ControlKey.Ctrl_F: return TTKeyMacro.CTRL_F;
                case ControlKey.Ctrl_G: return TTKeyMacro.CTRL_G;
                case ControlKey.Ctrl_H: return TTKeyMacro.CTRL_H;
                case ControlKey.Ctrl_I: return TTKeyMacro.CTRL_I;
                case ControlKey.Ctrl_J: return TTKeyMacro.CTRL_J;
                case ControlKey.Ctrl_K: return TTKeyMacro.CTRL_K;
                case ControlKey.Ctrl_L: return TTKeyMacro.CTRL_L;
                case ControlKey.Ctrl_M: return TTKeyMacro.CTRL_M;
                case ControlKey.Ctrl_N: return TTKeyMacro.CTRL_N;
                case ControlKey.Ctrl_O: return TTKeyMacro.CTRL_O;
                case ControlKey.Ctrl_P: return TTKeyMacro.CTRL_P;
                case ControlKey.Ctrl_Q: return TTKeyMacro.CTRL_Q;
                case ControlKey.Ctrl_R: return TTKeyMacro.CTRL_R;
                case ControlKey.Ctrl_S: return TTKeyMacro.CTRL_S;
                case ControlKey.Ctrl_T: return TTKeyMacro.CTRL_T;
                case ControlKey.Ctrl_U: return TTKeyMacro.CTRL_U;
                case ControlKey.Ctrl_V: return TTKeyMacro.CTRL_V;
                case ControlKey.Ctrl_W: return TTKeyMacro.CTRL_W;
                case ControlKey.Ctrl_X: return TTKeyMacro.CTRL_X;
                case ControlKey.Ctrl_Y: return TTKeyMacro.CTRL_Y;
                case ControlKey.Ctrl_Z: return TTKeyMacro.CTRL_Z;
                case ControlKey.Wyse_Shift_Tab: return "{Shift Tab}";
                case ControlKey.Wyse_Shift_Enter: return "{Shift Enter}";
                case ControlKey.Wyse_Send: return "{Send}";
                // SendControlKey catches this and reports ErrorSendKeys.
                default: throw new NotSupportedException(Properties.UiPath_Terminal.InvalidControlKeyException);
            }
        }

        /// <summary>
        /// Set encryption method for connection
        /// </summary>
        /// <param name="connectionData"></param>
        private void SetEncryptionMethod(ConnectionData connectionData)
        {
            // Nothing is set unless SSL is enabled. Connect calls this before SessionStart, so
            // these properties take effect when the session starts.
            if (connectionData.EnableSSL)
            {
                TTermErrorHandling(_ttSession.PropSetValue("Comms.SSLEnabled", 1), "SSLEnabled");

                // SSL2, SSL3 and TLS 1.0 are turned off, and TLS 1.1 and 1.2 are turned on.
                TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowSSL2", false), "AllowSSL2");
 
                // Both branches set the same four values, so a change meant only for 5250 goes in
                // this branch.
                if (_terminalType == TerminalType.Terminal5250)
                {
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowSSL3", false), "AllowSSL3");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1", false), "AllowTLS1");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1_1", true), "AllowTLS1_1");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1_2", true), "AllowTLS1_2");
                }
                else
                {
                    //for other terminals like 3270, VT
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowSSL3", false), "AllowSSL3");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1", false), "AllowTLS1");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1_1", true), "AllowTLS1_1");
                    TTermErrorHandling(_ttSession.PropSetValue("Comms.AllowTLS1_2", true), "AllowTLS1_2");
                }
            }
            return;
        }

        /// <summary>
        /// Set emulation for connection
        /// </summary>
        /// <param name="connectionData"></param>
        private void SetEmulationType(ConnectionData connectionData)
        {
            // _terminalType is set here and read by Connect, SetField, SendKeys, GetControlKeyCode
            // and the connect handler. This method must therefore run before any of them.
            _terminalType = connectionData.TerminalType;

            // TerminalModel is read differently per emulation: as is for 3270 and HP, with 0
            // meaning a default for 5250, and split into digits for VT and WYSE.
            switch (_terminalType)
            {
                case TerminalType.Terminal3270:
                    SetEmulationMode(TTermEmulationType.IBM3270);
                    //Enable ExtendedAttributes by default now.
                    TTermErrorHandling(_ttSession.PropSetValue("ExtendedAttributes", true), "EnableExtendedAttributes");
                    // Enable screen size switching before the model is changed, the screen will be refreshed.
                    TTermErrorHandling(_ttSession.PropSetValue("ScreenSizeSwitching", true), "ScreenSizeSwitching");
                    // For 3270 the model is written to "Personality" after screen size switching
                    // is enabled.
                    TTermErrorHandling(_ttSession.PropSetValue("Personality", connectionData.TerminalModel), "SetTerminalModel");
                    break;
                case TerminalType.Terminal5250:
                    SetEmulationMode(TTermEmulationType.IBM5250);
                    TTermErrorHandling(_ttSession.PropSetValue("MapEnterToFieldPlus", false), "DisableMapEnterToFieldPlus");
                    // A model of 0 selects the 3477 FC mode value; any other number is passed
                    // through unchanged.
                    TTermErrorHandling(_ttSession.PropSetValue("IBM 5250 Mode",
                        connectionData.TerminalModel == 0 ? (int)TerminalModes5250.IBM_5250_3477_FC : connectionData.TerminalModel),
                        "SetTerminalModel");
                    break;
                case TerminalType.TerminalVT:
                    SetEmulationMode(TTermEmulationType.VT);
                    // Operating mode is chosen from the units digit, then SetVtTerminalId applies
                    // the full model number.
                    SetVtOperatingMode(connectionData.TerminalModel % 10);
                    SetVtTerminalId((TTVtTermId)connectionData.TerminalModel);
                    break;
                case TerminalType.TerminalHP:
                    SetEmulationMode(TTermEmulationType.HP);
                    TTermErrorHandling(_ttSession.PropSetValue("HPModel", connectionData.TerminalModel), "SetTerminalModel");
                    break;
                case TerminalType.TerminalANSI:
                    SetEmulationMode(TTermEmulationType.ANSI);
                    break;
                case TerminalType.TerminalSCOANSI:
                    SetEmulationMode(TTermEmulationType.SCOANSI);
                    break;
                case TerminalType.TerminalT653X:
                    SetEmulationMode(TTermEmulationType.T653X);
                    break;
                case TerminalType.TerminalWYSE:
                    SetEmulationMode(TTermEmulationType.WYSE);

                    // The units digit is the personality and the tens digit the screen size mode.
                    // For example, model 23 gives personality 3 and size mode 2.
                    int termModel = connectionData.TerminalModel % 10;
                    int sizeMode = connectionData.TerminalModel / 10;
                    // switch personality
                    TTermErrorHandling(_ttSession.PropSetValue("personality", termModel), "SetTerminalModel");
                    // set wyse model to 1 page
                    TTermErrorHandling(_ttSession.PropSetValue("nPages", 1), "SetNumberOfPages");

                    TTermErrorHandling(_ttSession.PropSetValue("ScreenSize.Mode", sizeMode), "ScreenSize");
                    break;
                // Any other terminal type gets 3270 emulation, but _terminalType keeps the value
                // that was passed in.
                default:
                    //default to 3270 emulation
                    SetEmulationMode(TTermEmulationType.IBM3270);
                    break;
            }
        }

        /// <summary>
        /// Internal encoding mapping for Terminal 3270/5250
        /// </summary>
        /// <param name="encoding">name of the encoding, DBCSPrimaryCodePage</param>
        /// <returns>Internal encoding code page number, 37 when the name is unknown</returns>
        private static int GetEncoding(string encoding)
        {
            // The parse is case-sensitive on member names. A null or unknown name gives the IBM037
            // value. A numeric string parses to that number even if no member has it.
            return Enum.TryParse(encoding, false, out EncodingsTT result) ? (int)result : (int)EncodingsTT.IBM037;
        }

        public static string ReplaceUnprintableCharactersFromString(string inputValue)
        {
            return _compiledUnicodeRegex.Replace(inputValue, "?");
        }

        /// <summary>
        /// Convert an emulator field to a terminal field
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="len"></param>
        /// <param name="text"></param>
        /// <param name="extendedAttr"></param>
        /// <param name="fldAttr"></param>
        /// <param name="fg"></param>
        /// <returns></returns>
        private UiPath.Terminal.Data.TerminalField ConvertField(int row, int col, int len, string text, UInt32 extendedAttr, UInt32 fldAttr, Color fg)
        {
            Log.Instance.Trace("UiPathTerminal.ConvertField {0}, {1}, {2}", row, col, len);

            // Converts 0-based coordinates to a 1-based span that may wrap across rows. For
            // example, with width 80, row 2, column 75 and length 10 give a start of (3, 76) and
            // an end of (4, 5). Extended attribute bits 1, 2 and 16 become Blink, Underline and
            // Reverse. Field attribute bits 1 and 2 become Protected and Modified. The field is
            // hidden only when extended bit 128 and field bit 16 are both set.
            UiPath.Terminal.Data.TerminalField field = new UiPath.Terminal.Data.TerminalField
            {

                RowStart = row + 1,
                ColStart = col + 1,
                RowEnd = row + ((col + len - 1) / _screenWidth) + 1,
                ColEnd = ((col + len - 1) % _screenWidth) + 1,
                Text = ReplaceUnprintableCharactersFromString(text),
                Length = text.Length,
                Blink = (extendedAttr & 1u) != 0u,
                Underline = (extendedAttr & 2u) != 0u,
                Reverse = (extendedAttr & 16u) != 0u,
                Visible = ((extendedAttr & 128u) == 0u || ((fldAttr & 16u) == 0u)),
                Modified = ((fldAttr & 2u) != 0u),
                Protected = ((fldAttr & 1u) != 0u),
            };

            // The background always starts as Black, and the emulator's background color is not
            // used.
            int fgCode = ConvertToSystemColor(fg).ToArgb();
            int bgCode = System.Drawing.Color.Black.ToArgb();
            // Reverse video swaps the two colors, giving a black foreground on the mapped color.
            if (field.Reverse)
            {
                field.ForegroundColor = bgCode;
                field.BackgroungColor = fgCode;
            }
            else
            {
                field.ForegroundColor = fgCode;
                field.BackgroungColor = bgCode;
            }

            // These color rules form one else-if chain. Hidden fields become black on black.
            // Otherwise a black foreground becomes dark green. Only when neither applies does
            // blink give a gray background.
            if (!field.Visible)
            {
                field.ForegroundColor = System.Drawing.Color.Black.ToArgb();
                field.BackgroungColor = System.Drawing.Color.Black.ToArgb();
            }
            else if (fg == Color.Black)
            {
                field.ForegroundColor = System.Drawing.Color.DarkGreen.ToArgb();
            }
            else if (field.Blink)
            {
                field.BackgroungColor = System.Drawing.Color.Gray.ToArgb();
            }
            return field;
        }

        /// <summary>
        /// Waits for the keyboard, reads the live screen and raises ScreenChanged only if the text
        /// differs from the cache. Unlike ScreenImageChanged, an empty or blank read is stored
        /// here. A failed read that returns string.Empty therefore replaces the cache.
        /// </summary>
        private void CheckScreenChanged()
        {
            //Raise a RaiseScreenChanged event when screen text is changed after sending keys.
            WaitKbEnabled(WAIT_KB);
            // This is the same lock ScreenImageChanged holds, so the two writers cannot interleave
            // a read and a store.
            lock (_screenCacheLock)
            {
                var screenText = GetScreenText();

                // The early return happens inside the lock and skips the event when nothing
                // changed.
                if (screenText.Equals(_screenCache)) return;
                _screenCache = screenText;
            }
            RaiseScreenChanged();
        }

        /// <summary>
        /// Builds a field for the cells just typed, starting at the 0-based position. Attributes
        /// and color come from the first cell. FieldChanged is raised only when the field is
        /// visible. A failed attribute or color read raises an error event and returns without
        /// raising FieldChanged.
        /// </summary>
        private void FireFieldChangedEvent(int row, int col, string text)
        {
            Log.Instance.Trace("UiPathTerminal.FireFieldChangedEvent row={0}, col={1}, len={2}", row, col, text.Length);
            UiPath.Terminal.Data.TerminalField field = null;
            UInt32[] attribs;
            // The read length is text.Length from the start cell, so text that runs past the end
            // of the row reads into the next one.
            _res = _ttSession.DispReadAttrs(row, col, text.Length, out attribs);
            if (_res != TTResult.Ok)
            {
                Log.Instance.Error("UiPathTerminal.FireFieldChangedEvent DispReadAttrs Error {0}", _res);
                RaiseError(TerminalResultCode.TTermReadAttributesError);
                return;
            }
            Color[] fgColors, bgColors;
            _res = _ttSession.DispReadColors(row, col, text.Length, out fgColors, out bgColors);
            if (_res != TTResult.Ok)
            {
                Log.Instance.Error("UiPathTerminal.FireFieldChangedEvent DispReadColors Error {0}", _res);
                RaiseError(TerminalResultCode.TTermReadColorAttrsError);
                return;
            }

            EmFieldInfo fieldInfo;
            // When the emulation does not support field lookup, the field attribute is 0, and the
            // field reports as unprotected and unmodified.
            if (TTResult.Notimp == _ttSession.EmGetFieldAt(row, col, out fieldInfo))
            {
                field = ConvertField(row, col, text.Length, text, attribs[0], 0, fgColors[0]);
            }
            else
            {
                field = ConvertField(row, col, text.Length, text, attribs[0], fieldInfo.fldAttr, fgColors[0]);
            }

            if (field == null) return;
            // Hidden fields, such as password entries, are never reported through FieldChanged.
            if (this.FieldChanged != null && field.Visible)
            {
                // The position is 1-based and one past the last typed character on the same row.
                // For example, row 4, column 9 with "abc" gives (5, 13). It does not wrap past the
                // row end.
                CursorPosition cp = new CursorPosition(row + 1, col + text.Length + 1);//Cursor position after user typing
                FieldChanged(this, new Events.FieldChangedEventArgs(field, cp));
            }
        }

        //**
        //* Logs and raises an error for the API calls which return enum TTResult other than TTResult.Ok
        //***/
        private void TTermErrorHandling(TTResult res, string functionName)
        {
            // Only logs and raises a generic Error. The caller carries on, so a failed property
            // write does not stop Connect.
            if (res != TTResult.Ok)
            {
                Log.Instance.Error("UiPathTerminal.APICall Error in function {0} : {1}", functionName, res);
                RaiseError(TerminalResultCode.Error);
            }
        }

        #endregion
        /// <summary>
        /// The polling condition for WaitKbEnabled. The keyboard state is read first, and the
        /// result is true only when the session is connected and the keyboard is unlocked.
        /// </summary>
        private bool IsKeyboardUnlocked()
        {
            KeyboardState keyboardState = default;
            _ttSession.EmGetKeyboardState(ref keyboardState);
            return Connected && keyboardState == KeyboardState.Unlocked;
        }
    }
}
