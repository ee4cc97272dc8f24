/*
 * Wraps an EXTRA terminal session, reached through its automation objects, behind the terminal
 * client interfaces. Connect opens a named session and stores the sessions, session and screen
 * objects in fields that the other members read; Disconnect closes the session and clears those
 * fields. GetScreen turns the screen's per-cell field attributes into a list of fields with their
 * text, and input goes through PutString, SendKeys and MoveTo. WaitHostQuiet polls the operator
 * information area and backs Connected and both wait methods. In read-only mode a one-second timer
 * stands in for host events, raising ScreenChanged and CursorChanged from thread-pool threads.
 */
using EXTRA;
using System;
using System.Drawing;
using System.Timers;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;
using UiPath.Terminal.AttachmateExtra.Properties;
using UiPath.Terminal.Properties;

namespace UiPath.Terminal.AttachmateExtra
{
    public class AttachmateExtraTerminal : ITerminalClient, ITerminalActions, ITerminalEvents
    {

        /// <summary>
        /// Set by Connect in read-only mode and cleared by the first timer tick, so that tick
        /// reports the screen even if Connected is still false or the screen shows no update.
        /// </summary>
        private bool afterConnect = false;

        /// <summary>
        /// Set by Connect, nulled by Disconnect; members other than Connect and Disconnect assume
        /// _screen is set and rely on their catch blocks when it is not.
        /// </summary>
        private ExtraSessions _sessions;
        private ExtraSession _session;
        private ExtraScreen _screen;

        /// <summary>
        /// Created only for read-only connections; null otherwise and after Disconnect.
        /// </summary>
        private System.Timers.Timer _terminalPokeTimer;

        /// <summary>
        /// Last cursor position reported through UpdateCursor. Both values start at 0 while screen
        /// rows and columns start at 1, so the first tick that sees no screen update also raises
        /// CursorChanged.
        /// </summary>
        private int _lastCursorRow;
        private int _lastCursorColumn;

        public event ScreenChangedEventHandler ScreenChanged;
        /// <summary>
        /// Empty accessors drop every handler, so subscribers to this event are never called.
        /// </summary>
        public event FieldChangedEventHandler FieldChanged
        {
            add { }
            remove { }
        }
        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        /// <summary>
        /// Handlers are discarded here as well; no control keys are reported.
        /// </summary>
        public event ControlKeyReceivedEventHandler ControlKeyReceived
        {
            add { }
            remove { }
        }
        /// <summary>
        /// Handlers are discarded; errors are only logged.
        /// </summary>
        public event TerminalErrorEventHandler TerminalErrorRaised
        {
            add { }
            remove { }
        }

        /// <summary>
        /// True only when the session reports connected, the OIA connection status is 1, and
        /// WaitHostQuiet(100, 10) then sees the host quiet. Reading this property can block for
        /// about that long, and any exception reads as false.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    if (_session != null && _session.Connected != 0 && _screen != null)
                    {
                        if (((OIA)(dynamic)_screen.OIA).ConnectionStatus == 1)
                        {
                            return WaitHostQuiet(100, 10);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("Error checking connection status: {0}", ex.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Returns ClientInitializationFailed if the sessions object cannot be created,
        /// ConnectionFailed if opening the session or reading its screen throws, and Success
        /// otherwise. Any other exception maps to TerminalOperationNotSupported.
        /// </summary>
        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            try
            {
                try
                {
                    _sessions = new ExtraSessions();
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("Error connecting terminal: {0}", ex.Message);
                    return TerminalResultCode.ClientInitializationFailed;
                }

                if (_sessions == null)
                {
                    Log.Instance.Error("Error creating proxy objects");
                    return TerminalResultCode.ClientInitializationFailed;
                }

                try
                {
                    // Only the file name part of the profile path is passed to Open; for example
                    // "a\\b\\name.ext" opens "name.ext".
                    string sessionName = System.IO.Path.GetFileName(connectionData.Profile);
                    _session = (ExtraSession)(dynamic)_sessions.Open(sessionName);

                    if (connectionData.ShowTerminal)
                    {
                        _session.WindowState = 1;
                    }

                    _screen = (ExtraScreen)(dynamic)_session.Screen;
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("Error connecting terminal: {0}", ex.Message);
                    return TerminalResultCode.ConnectionFailed;
                }

                if (_session == null || _screen == null)
                {
                    Log.Instance.Error("Error creating proxy objects");
                    return TerminalResultCode.ClientInitializationFailed;
                }


                TerminalResultCode result = TerminalResultCode.Success;

                if (result == TerminalResultCode.Success)
                {
                    if (ConnectionMode.Readonly.Equals(connectionData.Mode))
                    {
                        // A read-only session gets no pushed updates here, so the screen is polled
                        // once a second. Elapsed runs on thread-pool threads, and a slow tick can
                        // overlap the next one. The first tick raises ScreenChanged for the new session.
                        afterConnect = true;
                        _terminalPokeTimer = new System.Timers.Timer(1000.0);
                        _terminalPokeTimer.Elapsed += _terminalPoke_Elapsed;
                        _terminalPokeTimer.AutoReset = true;
                        _terminalPokeTimer.Start();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error connecting terminal: {0}", ex.Message);
                return TerminalResultCode.TerminalOperationNotSupported;
            }
        }

        /// <summary>
        /// Stops the poll timer before closing the session. Errors while closing are logged but do
        /// not change the result, so a failed close still returns Success. NotConnected is returned
        /// only when no session was open. The fields are cleared in every case.
        /// </summary>
        public TerminalResultCode Disconnect()
        {
            TerminalResultCode result = TerminalResultCode.Success;

            if (_terminalPokeTimer != null)
            {
                _terminalPokeTimer.Stop();
                _terminalPokeTimer = null;
            }

            try
            {
                if (_session != null)
                {
                    // The application object is read while the session is still open, so Quit can
                    // be called on it after CloseEx.
                    dynamic application = _session.Application;

                    _session.Connected = 0;
                    _session.CloseEx(8);

                    application.Quit();
                }
                else
                    result = TerminalResultCode.NotConnected;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error disconnecting terminal: {0}", ex.Message);
            }

            _sessions = null;
            _session = null;
            _screen = null;

            return result;
        }

        /// <summary>
        /// Builds fields by scanning every cell row by row, both indexes starting at 1. A change in
        /// attribute only marks a boundary, and the field starts at the next cell with the same
        /// attribute, so the boundary cell belongs to no field. For example, attributes A A B B B
        /// across columns 1 to 5 give a field at column 2 with length 1 and one at column 4 with
        /// length 2. lastAttr is not reset at a row end, so a field can run onto the next row.
        /// </summary>
        public ScreenData GetScreen()
        {
            ScreenData screenData = new ScreenData();

            try
            {
                TerminalField terminalField = null;

                System.Collections.Generic.List<TerminalField> terminalFieldList = new System.Collections.Generic.List<TerminalField>();

                // -1 makes the first cell always count as a change, so the first field can begin
                // no earlier than the second cell.
                short lastAttr = -1;
                short attr = -1;
                bool startNewField = false;

                for (short row = 1; row <= _screen.Rows; row++)
                {

                    for (short col = 1; col <= _screen.Cols; col++)
                    {

                        attr = _screen.FieldAttribute(row, col);

                        if (attr != lastAttr)
                        {
                            startNewField = true;
                        }
                        else
                        {
                            if (startNewField)
                            {
                                terminalField = new TerminalField
                                {
                                    RowStart = row,
                                    RowEnd = row,
                                    ColStart = col,
                                    ColEnd = col,
                                    Length = 1,
                                    Protected = (attr & 0x20) > 0, // hardcoded check for protected attr   
                                    ForegroundColor = Color.Lime.ToArgb(), // needed for js parsing, but not accurate
                                };

                                terminalFieldList.Add(terminalField);

                                startNewField = false;
                            }
                            else // same field > update position/add to length
                            {
                                terminalField.RowEnd = row;
                                terminalField.ColEnd = col;

                                terminalField.Length++;
                            }
                        }

                        lastAttr = attr;

                    }
                }

                // Text is read after the scan, one GetString call per field, from the field's
                // start for its counted length.
                foreach (var field in terminalFieldList)
                {
                    field.Text = _screen.GetString(field.RowStart, field.ColStart, field.Length);
                }

                screenData.Fields = terminalFieldList.ToArray();

                // The whole screen is read as one block with wrapping off for RawText.
                screenData.RawText = _screen.GetStringEx(1, 1, (short)_screen.Rows, (short)_screen.Cols, ATM_AREA.ATM_AREA_BLOCK, ATM_WRAP.ATM_WRAP_OFF, 0, 0);
                screenData.Cursor = new CursorPosition(_screen.Row, _screen.Col);
                screenData.Size = new ScreenSize(_screen.Rows, _screen.Cols);

                screenData.Error = TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("GetScreen error: {0}", ex.ToString());
            }

            return screenData;
        }

        public TerminalResultCode MoveCursor(int row, int column)
        {
            TerminalResultCode result = TerminalResultCode.Success;

            try
            {
                // Coordinates are narrowed to short for MoveTo; no range check is done here.
                _screen.MoveTo((short)row, (short)column);
            }
            catch (Exception ex)
            {
                Log.Instance.Error("MoveCursor error: {0}", ex.ToString());
                result = TerminalResultCode.TerminalOperationNotSupported;
            }

            return result;
        }

        /// <summary>
        /// Writes text at the field's start cell and reads back the same number of characters into
        /// actualText, so the caller can compare what the screen accepted. A null text throws
        /// inside the try and yields TerminalOperationNotSupported with actualText empty.
        /// </summary>
        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            TerminalResultCode result = TerminalResultCode.Success;

            actualText = String.Empty;

            try
            {
                _screen.PutString(text, criteria.RowStart, criteria.ColStart);

                actualText = _screen.GetString(criteria.RowStart, criteria.ColStart, text.Length);
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SetField error: {0}", ex.ToString());
                result = TerminalResultCode.TerminalOperationNotSupported;
            }

            return result;
        }

        /// <summary>
        /// Text waits are not supported by this client; every path returns
        /// TerminalOperationNotSupported.
        /// </summary>
        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            try
            {
                return TerminalResultCode.TerminalOperationNotSupported;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("WaitText error: {0}", ex.ToString());
            }

            return TerminalResultCode.TerminalOperationNotSupported;
        }

        public TerminalResultCode SendKeys(string keys)
        {
            TerminalResultCode result = TerminalResultCode.Success;

            try
            {
                // The string goes to SendKeys unchanged, so bracketed mnemonics such as those from
                // GetControlKeyCode are passed through as written.
                _screen.SendKeys(keys);
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendKeys error: {0}", ex.ToString());
                result = TerminalResultCode.TerminalOperationNotSupported;
            }

            return result;
        }

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            TerminalResultCode result = TerminalResultCode.Success;

            try
            {
                // A key with no mapping makes GetControlKeyCode throw; the catch turns that into
                // TerminalOperationNotSupported.
                result = SendKeys(GetControlKeyCode(key));
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendControlKey error: {0}", ex.ToString());
                result = TerminalResultCode.TerminalOperationNotSupported;
            }

            return result;
        }

        /// <summary>
        /// Polls the OIA text and returns true when its character at index 90 reads 32 and stays 32
        /// for settletime milliseconds. A 64 keeps it polling until timeout milliseconds have
        /// passed, and any other value ends the wait with false. A disconnected OIA is treated as
        /// 64. Both limits are based on Environment.TickCount.
        /// </summary>
        private bool WaitHostQuiet(int timeout, int settletime)
        {
            int endTime;
            int endTimeSettle;
            Int32 opReturn;
            
            endTime = timeout + Environment.TickCount;

            OIA oia = (OIA)(dynamic)_screen.OIA;

            // An OIA string shorter than 103 characters is not read at all; after sleeping
            // settletime the method reports the host quiet.
            if (oia.Value.Length < 103)
            {
                System.Threading.Thread.Sleep(settletime);
                Log.Instance.Debug("WaitHostQuiet({0}, {1}): true", timeout, settletime);
                return true;
            }

            endTimeSettle = 0;

            while (true)
            {
                if (oia.ConnectionStatus == 0)
                    opReturn = 64;
                else
                    opReturn = oia.Value.Substring(90, 1).ToCharArray(0, 1)[0];

                Log.Instance.Debug("WaitHostQuiet({0}, {1}): wreturn={2}", timeout, settletime, opReturn);

                // The first 32 starts the settle window and polls again. With settletime 0 the
                // window ends once TickCount moves past the start tick.
                if (opReturn == 32)
                {
                    if (endTimeSettle == 0)
                    {
                        endTimeSettle = settletime + Environment.TickCount;
                        continue;
                    }

                    if (Environment.TickCount <= endTimeSettle)
                    {
                        continue;
                    }

                    break;
                }

                // Timeout is checked only on the 64 path; during settling the loop is bounded by
                // settletime instead.
                if (opReturn != 64 || Environment.TickCount > endTime)
                {
                    break;
                }

                // A 64 that appears during settling resets the window, so a new 32 must stay
                // steady for the full settletime again.
                endTimeSettle = 0;
            }

            return (opReturn == 32);
        }

        /// <summary>
        /// Connected already runs WaitHostQuiet(100, 10), so this performs a second wait with the
        /// caller's timeout and no settle time. Success means the host went quiet; otherwise the
        /// result is WaitScreenTimedOut.
        /// </summary>
        public TerminalResultCode WaitScreenReady(int timeout)
        {
            if (!Connected)
            {
                return TerminalResultCode.NotConnected;
            }

            try
            {
                return WaitHostQuiet(timeout, 0) ? TerminalResultCode.Success : TerminalResultCode.WaitScreenTimedOut;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("WaitScreenReady error: {0}", ex.ToString());
            }

            return TerminalResultCode.TerminalOperationNotSupported;
        }

        /// <summary>
        /// Uses the same OIA check as WaitScreenReady and returns the same results.
        /// </summary>
        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            if (!Connected)
            {
                return TerminalResultCode.NotConnected;
            }

            try
            {
                return WaitHostQuiet(timeout, 0) ? TerminalResultCode.Success : TerminalResultCode.WaitScreenTimedOut;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("WaitKbEnabled error: {0}", ex.ToString());
            }

            return TerminalResultCode.TerminalOperationNotSupported;
        }

        /// <summary>
        /// Colors are not available from this client; the method always throws.
        /// </summary>
        public Color GetColorAtPosition(int row, int column)
        {
            throw new NotImplementedException(String.Format(UiPath_Terminal.ColorNotImplementedFormat, UiPath_Terminal.AttachmateExtraProvider));
        }

        private void _terminal_Closed(object sender, EventArgs e)
        {
            ConnectionChanged?.Invoke(sender, new ConnectionChangedEventArgs(ConnectionStatus.Unknown, TerminalResultCode.Success));
        }

        /// <summary>
        /// Reads the cursor from the screen and passes it to the overload below.
        /// </summary>
        private void UpdateCursor(bool raiseEvent = true)
        {
            UpdateCursor(_screen.Row, _screen.Col, raiseEvent);
        }

        /// <summary>
        /// Stores the position first, so a later comparison in the poll tick is against this value
        /// even when no event is raised.
        /// </summary>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            _lastCursorRow = row;
            _lastCursorColumn = column;

            if (raiseEvent && CursorChanged != null)
            {
                var cursorPosition = new CursorPosition { Row = row, Column = column };
                CursorChanged(this, new CursorChangedEventArgs(cursorPosition));
            }
        }

        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            if (ConnectionChanged != null)
            {
                ConnectionChanged(this, new ConnectionChangedEventArgs(status, error));
            }
        }

        /// <summary>
        /// Reading the full screen through GetScreen happens only when a handler is attached.
        /// </summary>
        private void RaiseScreenChanged()
        {
            Log.Instance.Trace("EhllTerminal.RaiseScreenChanged");

            if (ScreenChanged != null)
            {
                ScreenChanged(this, new ScreenChangedEventArgs(GetScreen()));
            }
        }

        /// <summary>
        /// Runs each second in read-only mode. The first tick after Connect reports the screen
        /// unconditionally. Later ticks raise ScreenChanged when the screen's Updated flag is
        /// nonzero, or else raise CursorChanged if the cursor moved since the last report. Ticks
        /// that find no connection do nothing, and exceptions are logged so the timer keeps
        /// running.
        /// </summary>
        private void _terminalPoke_Elapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!Connected && !afterConnect)
                {
                    Log.Instance.Trace("EhllTerminal._terminalPoke_Elapsed - no connection");
                    return;
                }

                bool updated = false;

                if (afterConnect)
                {
                    Log.Instance.Trace("EhllTerminal._terminalPoke_Elapsed - connected");
                    afterConnect = false;
                    updated = true;
                }
                else
                {
                    updated = _screen.Updated != 0;
                }

                if (updated)
                {
                    RaiseScreenChanged();
                }
                else
                {
                    if (_lastCursorRow != _screen.Row || _lastCursorColumn != _screen.Col)
                    {
                        Log.Instance.Trace("EhllTerminal._terminalPoke_Elapsed - updating cursor");
                        UpdateCursor(_screen.Row, _screen.Col);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("Error querying connection status: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Maps control keys to the bracketed mnemonics used by SendKeys. F1 to F24 become PF1 to
        /// PF24, ShiftTab becomes BackTab, and ScrollBack and ScrollForward become RollUp and
        /// RollDown. Any other key throws.
        /// </summary>
        private string GetControlKeyCode(ControlKey key)
        {
            switch (key)
            {
                case ControlKey.Enter:
                    return "<Enter>";
                case ControlKey.Tab:
                    return "<Tab>";
                case ControlKey.ShiftTab:
                    return "<BackTab>";
                case ControlKey.DownArrow:
                    return "<Down>";
                case ControlKey.UpArrow:
                    return "<Up>";
                case ControlKey.RightArrow:
                    return "<Right>";
                case ControlKey.LeftArrow:
                    return "<Left>";
                case ControlKey.Insert:
                    return "<Insert>";
                case ControlKey.F1:
                    return "<PF1>";
                case ControlKey.F2:
                    return "<PF2>";
                case ControlKey.F3:
                    return "<PF3>";
                case ControlKey.F4:
                    return "<PF4>";
                case ControlKey.F5:
                    return "<PF5>";
                case ControlKey.F6:
                    return "<PF6>";
                case ControlKey.F7:
                    return "<PF7>";
                case ControlKey.F8:
                    return "<PF8>";
                case ControlKey.F9:
                    return "<PF9>";
                case ControlKey.F10:
                    return "<PF10>";
                case ControlKey.F11:
                    return "<PF11>";
                case ControlKey.F12:
                    return "<PF12>";
                case ControlKey.F13:
                    return "<PF13>";
                case ControlKey.F14:
                    return "<PF14>";
                case ControlKey.F15:
                    return "<PF15>";
                case ControlKey.F16:
                    return "<PF16>";
                case ControlKey.F17:
                    return "<PF17>";
                case ControlKey.F18:
                    return "<PF18>";
                case ControlKey.F19:
                    return "<PF19>";
                case ControlKey.F20:
                    return "<PF20>";
                case ControlKey.F21:
                    return "<PF21>";
                case ControlKey.F22:
                    return "<PF22>";
                case ControlKey.F23:
                    return "<PF23>";
                case ControlKey.F24:
                    return "<PF24>";
                case ControlKey.PA1:
                    return "<PA1>";
                case ControlKey.PA2:
                    return "<PA2>";
                case ControlKey.PA3:
                    return "<PA3>";
                case ControlKey.Clear:
                    return "<Clear>";
                case ControlKey.Reset:
                    return "<Reset>";
                case ControlKey.Attn:
                    return "<Attn>";
                case ControlKey.BackSpace:
                    return "<BackSpace>";
                case ControlKey.Home:
                    return "<Home>";
                case ControlKey.Delete:
                    return "<Delete>";
                case ControlKey.ScrollBack:
                    return "<RollUp>";
                case ControlKey.ScrollForward:
                    return "<RollDown>";
                case ControlKey.EraseEOF:
                    return "<EraseEOF>";
                case ControlKey.EraseInput:
                    return "<EraseInput>";
                default:
                    throw new Exception(UiPath_Terminal.InvalidControlKeyException);
            }
        }

    }
}
