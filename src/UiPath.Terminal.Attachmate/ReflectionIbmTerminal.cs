using System;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;
using UiPath.Terminal.Properties;
using System.Timers;
using System.Linq;
using System.Collections.Generic;
using Reflection;

namespace UiPath.Terminal.Attachmate
{
    /// <summary>
    /// Class representing a client connection to a mainframe application via IBM Reflection.
    /// </summary>
    public class ReflectionIbmTerminal :
        ITerminalClient
    {
        #region Events

        /// <summary>
        /// Event raised when the current screen in the mainframe application has changed.
        /// </summary>
        public event ScreenChangedEventHandler ScreenChanged;

        /// <summary>
        /// Event raised when a field on the current screen has changed.
        /// </summary>
        /// <remarks>
        /// This event is not used for Attachmate RWB since there is not a built-in event similar to a field changed event.
        /// </remarks>
        public event FieldChangedEventHandler FieldChanged
        {
            // Accessors that do nothing: handlers are dropped and never called.
            add { }
            remove { }
        }

        /// <summary>
        /// Event raised when the current cursor position in the mainframe application has changed.
        /// </summary>
        public event CursorChangedEventHandler CursorChanged;

        /// <summary>
        /// Event raised when the terminal connection in the mainframe application has changed.
        /// </summary>
        public event ConnectionChangedEventHandler ConnectionChanged;

        /// <summary>
        /// Event raised when a control key (function key, command key, etc) is sent from the terminal emulator.
        /// </summary>
        /// <remarks>
        /// This event is not used for Attachmate RWB since there is not a built-in event similar to control key received event.
        /// </remarks>
        public event ControlKeyReceivedEventHandler ControlKeyReceived
        {
            // Handlers added here are discarded, so this event never fires.
            add { }
            remove { }
        }

        /// <summary>
        /// Event raised when an error is raised from the terminal emulator.
        /// </summary>
        public event TerminalErrorEventHandler TerminalErrorRaised
        {
            // Handlers added here are discarded, so this event never fires.
            add { }
            remove { }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Instance of the Attachmate Terminal.
        /// </summary>
        dynamic _reflectionIbm;

        /// <summary>
        /// Periodic handler used to check for screen changes after a keyboard or mouse event is raised.
        /// </summary>
        private System.Timers.Timer terminalPokeTimer;

        /// <summary>
        /// Screen text cache to determine if the screen has changed.
        /// </summary>
        private string _screenCache = string.Empty;

        /// <summary>
        /// Last known row coordinate.
        /// </summary>
        private int lastCursorRow;

        /// <summary>
        /// Last known column coordinate.
        /// </summary>
        private int lastCursorColumn;

        /// <summary>
        /// Initial wait (in seconds) before connecting to the emulator.
        /// </summary>
        private const int InitWait = 1;

        #endregion

        #region Public members

        /// <summary>
        /// Returns if a session is connected.
        /// </summary>
        public bool Connected { get { try { return InternalConnected; } catch { return false; } } }

        /// <summary>
        /// Connect to a mainframe application via IBM Reflection.
        /// </summary>
        /// <param name="connectionData">Connection parameters needed to establish a connection.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            // This is the only status this class raises. The outcome is reported through the
            // return code, not through a later event.
            RaiseConnectionChanged(ConnectionStatus.Connecting, TerminalResultCode.Success);

            TerminalResultCode result;

            try
            {
                // The COM object is created again on every Connect; a session and poll timer held
                // from before are disconnected and released first.
                Disconnect();
                result = InitializeComObjects();
                if (!TerminalResultCode.Success.Equals(result))
                {
                    return result;
                }
                
                if (connectionData.ConnectionType == Enums.ConnectionType.OpenFile)
                {
                    _reflectionIbm.OpenSettings(InitWait, connectionData.Profile);
                }
                else
                {
                    switch (connectionData.TerminalType)
                    {
                        case TerminalType.Term3270:
                            _reflectionIbm.SetupSession(Constants.rcAlt, Constants.rcAlt, Constants.rcAlt);
                            break;
                        case TerminalType.Term5250:
                            _reflectionIbm.SetupSession(Constants.rcAltCtrl, Constants.rcHostGraphicsPurple, Constants.rcAlt);
                            break;
                        case TerminalType.Aom:
                            // These throws are caught by the outer catch, so the caller gets
                            // ErrorConnecting rather than an exception. A terminal type not listed
                            // gets no SetupSession call and still connects.
                            throw new NotSupportedException(UiPath_Terminal.InvalidTerminalTypeException); 
                        case TerminalType.Tn5250:
                            throw new NotSupportedException(UiPath_Terminal.InvalidTerminalTypeException); 
                    }

                    _reflectionIbm.HostName = connectionData.Host;
                }

                // -1   true
                //  0   false
                _reflectionIbm.Visible = connectionData.ShowTerminal ? -1 : 0;

                // Only Silent mode starts the poll timer. In other modes this class raises no
                // ScreenChanged or CursorChanged events, since nothing else calls UpdateCursor or
                // RaiseScreenChanged.
                if (ConnectionMode.Silent.Equals(connectionData.Mode))
                {
                    // poke timer to check if the screen changes
                    terminalPokeTimer = new Timer(500);
                    terminalPokeTimer.Elapsed += _terminalPoke_Elapsed;
                    terminalPokeTimer.AutoReset = true;
                    terminalPokeTimer.Start();
                }

                try
                {
                    // A failed initial wait is only logged, and the connection attempt goes on.
                    _reflectionIbm.Wait(InitWait.ToString());
                }
                catch (Exception ex)
                {
                    Log.Instance.Warn(@"Connection wait failed: {0}", ex.ToString());
                }

                _reflectionIbm.Connect();

                result = TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"Error connecting terminal: {0}", ex.ToString());
                Disconnect();
                result = TerminalResultCode.ErrorConnecting;
            }

            return result;
        }

        /// <summary>
        /// Disconnect from the mainframe application.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        /// <remarks>
        /// this method does not throw any exception.
        /// </remarks>
        public TerminalResultCode Disconnect()
        {
            try
            {
                return InternalDisconnect();
            }
            catch
            {
                return TerminalResultCode.Error;
            }
        }

        /// <summary>
        /// Gets the current screen content in the current connected session.
        /// </summary>
        /// <returns>The <see cref="ScreenData"/> object.</returns>
        public ScreenData GetScreen()
        {
            var ret = new ScreenData();

            try
            {
                var fields = new List<TerminalField>();

                int startRow = 1;
                int startCol = 1;
                int lastFieldPosition = 0;

                while (true)
                {
                    // Each search starts at the start of the previous field. Termination relies on
                    // the position check below, not on the search itself.
                    _reflectionIbm.FindField(startRow, startCol, 2, 0);

                    // A zero or negative coordinate means no field was found. This is also how a
                    // screen with no fields ends with an empty array.
                    if (_reflectionIbm.FoundFieldStartRow <= 0
                        || _reflectionIbm.FoundFieldStartColumn <= 0
                        || _reflectionIbm.FoundFieldEndRow <= 0
                        || _reflectionIbm.FoundFieldEndColumn <= 0)
                    {
                        break;
                    }

                    // Linear index of the field start, used only to order fields, e.g. row 2,
                    // column 5 on an 80-column screen gives 2*80+5 = 165.
                    int fieldPosition = _reflectionIbm.FoundFieldStartRow * _reflectionIbm.DisplayColumns
                        + _reflectionIbm.FoundFieldStartColumn;

                    // The search can return the same field or wrap back to an earlier one. A
                    // position that does not increase ends the scan, so each field is added once
                    // and the loop always ends.
                    if (fieldPosition <= lastFieldPosition)
                    {
                        break;
                    }

                    lastFieldPosition = fieldPosition;

                    startRow = _reflectionIbm.FoundFieldStartRow;
                    startCol = _reflectionIbm.FoundFieldStartColumn;

                    var field = new TerminalField();

                    field.RowStart = _reflectionIbm.FoundFieldStartRow;
                    field.ColStart = _reflectionIbm.FoundFieldStartColumn;
                    field.RowEnd = _reflectionIbm.FoundFieldEndRow;
                    field.ColEnd = _reflectionIbm.FoundFieldEndColumn;
                    field.Length = _reflectionIbm.FoundFieldLength;
                    field.Text = _reflectionIbm.GetFieldText(_reflectionIbm.FoundFieldStartRow, _reflectionIbm.FoundFieldStartColumn, _reflectionIbm.FoundFieldLength);
                    // The colour goes through ConvertColor, so unknown codes come back as Green,
                    // and it is stored as a packed ARGB int.
                    field.ForegroundColor = ConvertColor(_reflectionIbm.GetFieldColor(_reflectionIbm.FoundFieldStartRow, _reflectionIbm.FoundFieldStartColumn)).ToArgb();

                    int reflectionAttr = (int)_reflectionIbm.GetFieldAttributes(_reflectionIbm.FoundFieldStartRow, _reflectionIbm.FoundFieldStartColumn);
                    // Attribute bits as tested here: 1 marks a protected field, 4 a light-pen
                    // field, and 1024 a hidden one, so Visible is true only when that bit is
                    // clear.
                    field.Protected = (reflectionAttr & 1) > 0;
                    field.Visible = (reflectionAttr & 1024) == 0;
                    field.LightPen = (reflectionAttr & 4) > 0;
                    // The attribute value is not checked for a modified flag, so Modified is
                    // always false here.
                    field.Modified = false;

                    fields.Add(field);
                }
                
                // Get raw data
                ret.RawText = GetScreenText();

                // Get field data
                ret.Fields = fields.ToArray();

                // Get cursor data
                ret.Cursor = new CursorPosition(_reflectionIbm.CursorRow, _reflectionIbm.CursorColumn);

                // Get size data
                ret.Size = new ScreenSize(_reflectionIbm.DisplayRows, _reflectionIbm.DisplayColumns);

                // Error is set to Success only after every read succeeded. On an exception the
                // partly filled ScreenData is returned with its default Error.
                ret.Error = TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"GetScreen error: {0}", ex.ToString());
            }

            return ret;
        }
        
        /// <summary>
        /// Moves the cursor to the specified position.
        /// </summary>
        /// <param name="row">Row (vertical position) of where to place the cursor on the screen.</param>
        /// <param name="column">Column (horizontal position) of where to place the cursor on the screen.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode MoveCursor(int row, int column)
        {
            try
            {
                _reflectionIbm.MoveCursor(row, column);

                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"MoveCursor error: {0}", ex.ToString());
                return TerminalResultCode.Error;
            }
        }

        /// <summary>
        /// Sets text in the specified field.
        /// </summary>
        /// <param name="criteria">Field on the screen to set text into.</param>
        /// <param name="text">Text to set into the field.</param>
        /// <param name="actualText">Text actually entered in the field.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            // The method never sets actualText to anything else, so it is always empty.
            actualText = string.Empty;

            try
            {
                // The cursor is saved so it can be put back after typing. If the erase or the
                // typing fails, the early return leaves the cursor at the field.
                int row = _reflectionIbm.CursorRow;
                int col = _reflectionIbm.CursorColumn;

                _reflectionIbm.MoveCursor(criteria.RowStart, criteria.ColStart);

                TerminalResultCode result;

                // Erase
                result = SendControlKey(ControlKey.EraseEOF);
                if (result != TerminalResultCode.Success)
                {
                    return result;
                }

                result = SendKeys(text);
                if (result != TerminalResultCode.Success)
                {
                    return result;
                }

                // Move back to initial location
                return MoveCursor(row, col);
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"SetField error: {0}", ex.ToString());
                return TerminalResultCode.ErrorSettingField;
            }
        }

        /// <summary>
        /// Sends keys to the mainframe application.
        /// </summary>
        /// <param name="keys">Keys to send.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode SendKeys(string keys)
        {
            try
            {
                // Text is sent as-is. Control keys must go through SendControlKey.
                _reflectionIbm.TransmitANSI(keys);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"SendKeys error: {0}", ex.ToString());
            }

            return TerminalResultCode.Error;
        }

        /// <summary>
        /// Sends a control key to the mainframe application.
        /// </summary>
        /// <param name="key">The <see cref="ControlKey"/> key to send.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode SendControlKey(ControlKey key)
        {
            try
            {
                int o_Key = (int)GetControlKeyCode(key);
                _reflectionIbm.TransmitTerminalKey(o_Key);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"SendControlKey error: {0}", ex.ToString());
            }

            return TerminalResultCode.Error;
        }

        /// <summary>
        /// Waits until the screen is ready in the mainframe application.
        /// </summary>
        /// <param name="timeout">Max time to wait for in milliseconds.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode WaitScreenReady(int timeout)
        {
            // Checked first so a missing or disconnected session returns NotConnected, not a COM
            // error.
            if (!Connected)
                return TerminalResultCode.NotConnected;

            try
            {
                if (_reflectionIbm.KeyboardLocked == -1)
                {
                    // The timeout is given in milliseconds but passed as whole seconds by integer
                    // division. For example 2500 gives "2", and anything under 1000 gives "0". The
                    // wait runs only while the keyboard reports locked (-1).
                    _reflectionIbm.Wait((timeout / 1000).ToString());
                }

                // The lock is read again after the wait, so success means the keyboard is actually
                // unlocked now, whether or not a wait was made.
                return _reflectionIbm.KeyboardLocked != -1 ? TerminalResultCode.Success : TerminalResultCode.ErrorWaitingScreenReady;
            }
            catch (Exception ex)
            {
                Log.Instance.Error(@"WaitKbEnabled error: {0}", ex.ToString());
            }

            return TerminalResultCode.Error;
        }

        /// <summary>
        /// Waits until the screen is ready in the mainframe application (alias for <see cref="WaitScreenReady"/>).
        /// </summary> 
        /// <param name="timeout">Max time to wait for in milliseconds.</param>
        /// <returns>The result of the operation.</returns>
        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            return WaitScreenReady(timeout);
        }

        /// <summary>
        /// Gets the color of a cell at the specified position.
        /// </summary>
        /// <param name="row">Row (vertical position) of where to get the color.</param>
        /// <param name="column">Column (horizontal position) of where to get the color.</param>
        /// <returns>The color of the specified cell.</returns>
        public System.Drawing.Color GetColorAtPosition(int row, int column)
        {
            // Not wrapped in try/catch, so COM exceptions reach the caller.
            return ConvertColor(_reflectionIbm.GetFieldColor(row, column));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Update the current cursor position.
        /// </summary>
        /// <param name="row">Row (vertical position) of where the cursor is located on the screen.</param>
        /// <param name="column">Column (horizontal position) of where the cursor is located on the screen.</param>
        /// <param name="raiseEvent">Indicates if a cursor changed event should be raised.</param>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            lastCursorRow = row;
            lastCursorColumn = column;

            if (raiseEvent && CursorChanged != null)
            {
                CursorChanged(this, new CursorChangedEventArgs(new CursorPosition() { Row = row, Column = column }));
            }
        }

        /// <summary>
        /// Raise the ScreenChanged event to subscribers.
        /// </summary>
        private void RaiseScreenChanged()
        {
            // Builds a full ScreenData with GetScreen, so every change notification costs a
            // complete field scan.
            ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(GetScreen()));
        }

        /// <summary>
        /// Raise the ConnectionChanged event to subscribers.
        /// </summary>
        /// <param name="status">The new connection status.</param>
        /// <param name="error">Indicates if an error occurred while changing the connection status.</param>
        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(status, error));
        }

        /// <summary>
        /// Handler for the cursor and screen changes when a key or mouse event.
        /// </summary>
        private void _terminalPoke_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Connected)
            {
                // get cursor position
                try
                {
                    // Failures reading the cursor are logged and do not stop the screen check
                    // below.
                    int row = _reflectionIbm.CursorRow;
                    int col = _reflectionIbm.CursorColumn;
                    // Only a real move raises CursorChanged. The fields start at 0, so the first
                    // tick reports any position other than 0,0.
                    if (lastCursorRow != row || lastCursorColumn != col)
                    {
                        UpdateCursor(row, col);
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Error(@"Error querying cursor position: {0}", ex.ToString());
                }

                // get screen
                try
                {
                    string screenText = GetScreenText();
                    // A null read is ignored and does not replace the cache. A differing text
                    // updates the cache before the event, so each distinct screen is reported
                    // once.
                    if (screenText != null && screenText.CompareTo(_screenCache) != 0)
                    {
                        _screenCache = screenText;
                        RaiseScreenChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Error(@"Error querying screen text: {0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get the current screen content in the current connected session.
        /// </summary>
        /// <returns>The content of the screen in plain text.</returns>
        private string GetScreenText()
        {
            int rows = _reflectionIbm.DisplayRows;
            int columns = _reflectionIbm.DisplayColumns;

            // Reads the whole display as one run starting at 1,1, e.g. 24 rows * 80 columns = 1920
            // characters.
            return _reflectionIbm.GetDisplayText(1, 1, rows * columns);
        }

        /// <summary>
        /// Converts the specified <see cref="ControlKey"/> to a Reflection IBM terminal key code.
        /// </summary>
        /// <param name="key">The <see cref="ControlKey"/> to convert from.</param>
        /// <returns>The Reflection IBM terminal key code.</returns>
        private Constants GetControlKeyCode(ControlKey key)
        {
            // Only SessionType 3 is treated as 3270. Any other session type gets the Pf variants
            // of the function keys.
            bool is3270 = _reflectionIbm.SessionType == 3;

            switch (key)
            {
                case ControlKey.EnterKey:
                    return Constants.rcIBMEnterKey;
                case ControlKey.TabKey:
                    return Constants.rcIBMTabKey;
                case ControlKey.BackTabKey:
                    return Constants.rcIBMBacktabKey;
                case ControlKey.DownKey:
                    return Constants.rcIBMDownKey;
                case ControlKey.UpKey:
                    return Constants.rcIBMUpKey;
                case ControlKey.RightKey:
                    return Constants.rcIBMRightKey;
                case ControlKey.LeftKey:
                    return Constants.rcIBMLeftKey;
                case ControlKey.InsertKey:
                    return Constants.rcIBMInsertKey;
                case ControlKey.F1Key:
                    return is3270 ? Constants.rcIBMF1Key : Constants.rcIBMPf1Key;
                case ControlKey.F2Key:
                    return is3270 ? Constants.rcIBMF2Key : Constants.rcIBMPf2Key;
                case ControlKey.F3Key:
                    return is3270 ? Constants.rcIBMF3Key : Constants.rcIBMPf3Key;
                case ControlKey.F4Key:
                    return is3270 ? Constants.rcIBMF4Key : Constants.rcIBMPf4Key;
                case ControlKey.F5Key:
                    return is3270 ? Constants.rcIBMF5Key : Constants.rcIBMPf5Key;
                case ControlKey.F6Key:
                    return is3270 ? Constants.rcIBMF6Key : Constants.rcIBMPf6Key;
                case ControlKey.F7Key:
                    return is3270 ? Constants.rcIBMF7Key : Constants.rcIBMPf7Key;
                case ControlKey.F8Key:
                    return is3270 ? Constants.rcIBMF8Key : Constants.rcIBMPf8Key;
                case ControlKey.F9Key:
                    return is3270 ? Constants.rcIBMF9Key : Constants.rcIBMPf9Key;
                case ControlKey.F10Key:
                    return is3270 ? Constants.rcIBMF10Key : Constants.rcIBMPf10Key;
                case ControlKey.F11Key:
                    return is3270 ? Constants.rcIBMF11Key : Constants.rcIBMPf11Key;
                case ControlKey.F12Key:
                    return is3270 ? Constants.rcIBMF12Key : Constants.rcIBMPf12Key;
                case ControlKey.F13Key:
                    return is3270 ? Constants.rcIBMF13Key : Constants.rcIBMPf13Key;
                case ControlKey.F14Key:
                    return is3270 ? Constants.rcIBMF14Key : Constants.rcIBMPf14Key;
                case ControlKey.F15Key:
                    return is3270 ? Constants.rcIBMF15Key : Constants.rcIBMPf15Key;
                case ControlKey.F16Key:
                    return is3270 ? Constants.rcIBMF16Key : Constants.rcIBMPf16Key;
                case ControlKey.F17Key:
                    return is3270 ? Constants.rcIBMF17Key : Constants.rcIBMPf17Key;
                case ControlKey.F18Key:
                    return is3270 ? Constants.rcIBMF18Key : Constants.rcIBMPf18Key;
                case ControlKey.F19Key:
                    return is3270 ? Constants.rcIBMF19Key : Constants.rcIBMPf19Key;
                case ControlKey.F20Key:
                    return is3270 ? Constants.rcIBMF20Key : Constants.rcIBMPf20Key;
                case ControlKey.F21Key:
                    return is3270 ? Constants.rcIBMF21Key : Constants.rcIBMPf21Key;
                case ControlKey.F22Key:
                    return is3270 ? Constants.rcIBMF22Key : Constants.rcIBMPf22Key;
                case ControlKey.F23Key:
                    return is3270 ? Constants.rcIBMF23Key : Constants.rcIBMPf23Key;
                case ControlKey.F24Key:
                    return is3270 ? Constants.rcIBMF24Key : Constants.rcIBMPf24Key;
                case ControlKey.PA1Key:
                    return Constants.rcIBMPA1Key;
                case ControlKey.PA2Key:
                    return Constants.rcIBMPA2Key;
                case ControlKey.PA3Key:
                    return Constants.rcIBMPA3Key;
                case ControlKey.ClearKey:
                    return Constants.rcIBMClearKey;
                case ControlKey.ResetKey:
                    return Constants.rcIBMResetKey;
                case ControlKey.AttentionKey:
                    return Constants.rcIBMAttnKey;
                case ControlKey.BackspaceKey:
                    return Constants.rcIBMBackSpaceKey;
                case ControlKey.HomeKey:
                    return Constants.rcIBMHomeKey;
                case ControlKey.DeleteKey:
                    return Constants.rcIBMDeleteKey;
                case ControlKey.PageDownKey:
                    return Constants.rcIBMPageDownKey;
                case ControlKey.PageUpKey:
                    return Constants.rcIBMPageUpKey;
                case ControlKey.EraseEOF:
                    return Constants.rcIBMEraseEOFKey;
                case ControlKey.EraseInput:
                    return Constants.rcIBMEraseInputKey;
                default:
                    // Keys with no mapping throw here. SendControlKey catches this and returns
                    // Error, so nothing is transmitted.
                    throw new Exception(UiPath_Terminal.InvalidControlKeyException);
            }
        }

        /// <summary>
        /// Converts a terminal emulator color code to a <see cref="System.Drawing.Color"/> object.
        /// </summary>
        /// <param name="terminalColor">The terminal emulator color code.</param>
        /// <returns>The equivalent <see cref="System.Drawing.Color"/> object.</returns>
        private System.Drawing.Color ConvertColor(int terminalColor)
        {
            // Several emulator codes share one colour, and any code not listed falls through to
            // Green. Code 2 is returned as Pink.
            switch (terminalColor)
            {
                // Blue
                case 0:
                case 8:
                case 9:
                    return System.Drawing.Color.Blue;

                // Red
                case 1:
                case 14:
                    return System.Drawing.Color.Red;

                // Magenta
                case 2:
                    return System.Drawing.Color.Pink;

                // Green
                case 3:
                    return System.Drawing.Color.Green;

                // Turquoise
                case 4:
                    return System.Drawing.Color.Turquoise;

                // Yellow
                case 5:
                    return System.Drawing.Color.Yellow;

                // White
                case 6:
                case 10:
                    return System.Drawing.Color.White;

                // Green
                default:
                    return System.Drawing.Color.Green;
            }
        }

        /// <summary>
        /// Connect to the needed COM objects.
        /// </summary>
        /// <returns>The result of the operation.</returns>
        private TerminalResultCode InitializeComObjects()
        {
            Type tClient = Type.GetTypeFromProgID(@"ReflectionIBM.Session");

            // A null type means the ProgID is not registered on this machine, which is reported as
            // a connection error.
            if (null == tClient)
            {
                return TerminalResultCode.ErrorConnecting;
            }
            else
            {
                _reflectionIbm = Activator.CreateInstance(tClient);
            }

            if (null == _reflectionIbm)
            {
                return TerminalResultCode.ErrorConnecting;
            }

            return TerminalResultCode.Success;
        }

        /// <summary>
        /// Get if the current session is connected.
        /// </summary>
        private bool InternalConnected
        {
            get
            {
                // The emulator reports Connected as a number, and any non-zero value counts as
                // connected.
                return null != _reflectionIbm && _reflectionIbm.Connected != 0;
            }
        }

        public TerminalResultCode InternalDisconnect()
        {
            TerminalResultCode ret = TerminalResultCode.Success;

            // discard poke timer
            if (terminalPokeTimer != null)
            {
                // The timer is stopped before the COM object is released. A tick already running
                // then sees Connected as false once the field is null.
                terminalPokeTimer.Stop();
                terminalPokeTimer.Dispose();
                terminalPokeTimer = null;
            }

            if (null != _reflectionIbm)
            {
                // If Disconnect or Quit throws, _reflectionIbm stays set, and Disconnect() turns
                // the exception into Error.
                _reflectionIbm.Disconnect();

                _reflectionIbm.Quit();
                _reflectionIbm = null;
            }
            else
            {
                // Disconnecting without a session is reported as NotConnected, not as an error.
                ret = TerminalResultCode.NotConnected;
            }

            return ret;
        }

        #endregion
    }
}
