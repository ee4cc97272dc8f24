/*
 * Drives a Reflection session created as a COM object from a fixed CLSID and exposes it through
 * the terminal client interfaces. Connect creates the session, optionally loads a profile's
 * settings and sets its visibility. In Uninterupted mode it also starts a 500 ms timer whose ticks
 * compare the cursor position and screen text with the last values seen, raising CursorChanged or
 * ScreenChanged when they differ. Keys go out through Transmit and TransmitTerminalKey, while
 * cursor moves, field setting and text waits report FeatureNotSupported. Disconnect stops the
 * timer, then disconnects and quits the session.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Properties;
using UiPath.Terminal.Service;
using Reflection2;
using Timer = System.Timers.Timer;

namespace UiPath.Terminal.ReflectionUnix
{
    /// <summary>
    /// Interface for accepting messages from Reflection Terminal for OpenSystems
    /// </summary>
    public class ReflectionUnixTerminal : ITerminalClient, ITerminalActions, ITerminalEvents
    {
        /// <summary>
        /// COM session object; null before Connect and after Disconnect.
        /// </summary>
        Session _reflectionVT;
        /// <summary>
        /// Polling timer, created only in Uninterupted mode. Without it, no cursor or screen events
        /// are raised.
        /// </summary>
        Timer terminalPokeTimer;
        /// <summary>
        /// Last cursor position seen by the poll, 1-based. Both fields start at 0, which a
        /// non-negative reported position plus one never equals, so the first tick raises
        /// CursorChanged.
        /// </summary>
        int _last_cursor_row;
        int _last_cursor_col;
        /// <summary>
        /// Screen text from the last tick that raised ScreenChanged. Because it starts empty, a
        /// blank first screen raises nothing.
        /// </summary>
        string _screenCache = string.Empty;

        public event ScreenChangedEventHandler ScreenChanged;
        public event FieldChangedEventHandler FieldChanged
        {
            add
            {
                // not implemented
            }
            remove
            {
                // not implemented
            }
        }
        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        public event ControlKeyReceivedEventHandler ControlKeyReceived
        {
            add
            {
                // not implemented
            }
            remove
            {
                // not implemented
            }
        }

        public event TerminalErrorEventHandler TerminalErrorRaised
        {
            add
            {
                // not implemented
            }
            remove
            {
                // not implemented
            }
        }

        /// <summary>
        /// Errors reading the COM Connected property are reported as not connected instead of being
        /// thrown.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    return InternalConnected;
                }
                catch
                {
                    return false;
                }
            }
        }

        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            // Connecting is raised before anything is tried, even when creation then fails. No
            // Connected status is raised on success.
            RaiseConnectionChanged(ConnectionStatus.Connecting, TerminalResultCode.Success);

            try
            {
                TerminalResultCode resultLoad = LoadTypes();
                if (TerminalResultCode.Success.Equals(resultLoad) == false)
                {
                    return resultLoad;
                }

                // Settings come from the profile only for Profile connections; Host and Port in
                // connectionData are not used by this client.
                if (connectionData.ConnectionType == ConnectionType.Profile)
                {
                    _reflectionVT.OpenSettings(connectionData.Profile);
                }
                _reflectionVT.Visible = connectionData.ShowTerminal;

                if (ConnectionMode.Uninterupted.Equals(connectionData.Mode))
                {
                    // AutoReset makes the 500 ms tick repeat. Elapsed runs on thread-pool threads,
                    // so the events are raised off the caller's thread.
                    terminalPokeTimer = new Timer(500);
                    terminalPokeTimer.Elapsed += _terminalPoke_Elapsed;
                    terminalPokeTimer.AutoReset = true;
                    terminalPokeTimer.Start();
                }

                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                // Full exception text is logged, but the caller gets InvalidOperation no matter
                // which step failed. A session already created is quit and released.
                Log.Instance.Error("Error connecting terminal: {0}", ex.ToString());
                Disconnect();
                return TerminalResultCode.InvalidOperation;
            }
        }

        public TerminalResultCode Disconnect()
        {
            try
            {
                return InternalDisconnect();
            }
            catch
            {
                return TerminalResultCode.UnexpectedFailure;
            }
        }

        public ScreenData GetScreen()
        {
            // On failure the partly filled ScreenData is still returned, with Error left at its
            // default and the message logged.
            ScreenData output = new ScreenData();
            try
            {
                output.RawText = GetScreenText();
                // No field layout is read from the session, so Fields is always empty.
                output.Fields = new TerminalField[0];
                // Session positions are 0-based but reported 1-based: CursorRow 0 and CursorColumn
                // 4 give row 1, column 5.
                output.Cursor = new CursorPosition(_reflectionVT.CursorRow + 1, _reflectionVT.CursorColumn + 1);
                output.Size = new ScreenSize(_reflectionVT.DisplayRows, _reflectionVT.DisplayColumns);
                output.Error = TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("GetScreen error: {0}", ex.Message);
            }

            return output;
        }

        public TerminalResultCode MoveCursor(int row, int column)
        {
            return TerminalResultCode.FeatureNotSupported;
        }

        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            actualText = string.Empty;
            return TerminalResultCode.FeatureNotSupported;
        }

        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            return TerminalResultCode.FeatureNotSupported;
        }

        public TerminalResultCode SendKeys(string keys)
        {
            try
            {
                // Failures log only the exception message and become UnexpectedFailure.
                _reflectionVT.Transmit(keys);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendKeys error: {0}", ex.Message);
            }
            return TerminalResultCode.UnexpectedFailure;
        }

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            try
            {
                // Keys without a mapping throw from GetControlKeyCode, so they also end as
                // UnexpectedFailure.
                TerminalKeys rcKey = GetControlKeyCode(key);
                _reflectionVT.TransmitTerminalKey((int)rcKey);
                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("SendControlKey error: {0}", ex.Message);
            }
            return TerminalResultCode.UnexpectedFailure;
        }

        /// <summary>
        /// Nothing is waited for: timeout is ignored, and the result only reflects whether the
        /// session is connected right now.
        /// </summary>
        public TerminalResultCode WaitScreenReady(int timeout)
        {
            if (!Connected)
                return TerminalResultCode.NotConnected;
            return TerminalResultCode.Success;
        }

        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            // Uses the same immediate connection check as WaitScreenReady.
            return WaitScreenReady(timeout);
        }

        public Color GetColorAtPosition(int row, int column)
        {
            // Always throws NotImplementedException with a message formatted for this provider.
            throw new NotImplementedException(string.Format(UiPath_Terminal.ColorNotImplementedFormat, UiPath_Terminal.ReflectionforUNIXProvider));
        }

        /// <summary>
        /// Stores the position the poll compares against; passing raiseEvent as false records it
        /// without raising an event.
        /// </summary>
        private void UpdateCursor(int row, int column, bool raiseEvent = true)
        {
            _last_cursor_row = row;
            _last_cursor_col = column;

            if (raiseEvent)
            {
                CursorChanged?.Invoke(this, new CursorChangedEventArgs(new CursorPosition() { Row = row, Column = column }));
            }
        }

        private void RaiseScreenChanged()
        {
            ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(GetScreen()));
        }

        private void RaiseConnectionChanged(ConnectionStatus status, TerminalResultCode error)
        {
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(status, error));
        }

        /// <summary>
        /// Each tick checks Connected first, then reads the cursor and the screen in separate try
        /// blocks, so a failed cursor read does not skip the screen comparison.
        /// </summary>
        void _terminalPoke_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Connected)
            {
                try
                {
                    // Converted to 1-based before comparing, to match the values stored by
                    // UpdateCursor.
                    int crtRow = _reflectionVT.CursorRow + 1;
                    int crtCol = _reflectionVT.CursorColumn + 1;

                    if (_last_cursor_row != crtRow || _last_cursor_col != crtCol)
                    {
                        UpdateCursor(crtRow, crtCol);
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("Error querying cursor position: {0}", ex.ToString());
                }

                try
                {
                    string screenText = GetScreenText();

                    // A null read is ignored and the cache is kept. On a change, the cache is
                    // updated before the event, so a later tick does not raise the same change
                    // again.
                    if (screenText != null && screenText.CompareTo(_screenCache) != 0)
                    {
                        _screenCache = screenText;
                        // GetScreen reads the text again, so the event can carry a screen newer
                        // than the one just cached.
                        RaiseScreenChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Error("Error querying screen text: {0}", ex.Message);
                }
            }
        }

        private string GetScreenText()
        {
            // Reads the visible window starting at its top row: with ScreenTopRow 100, 24 display
            // rows and 80 columns, the call is GetText(100, 0, 124, 80).
            int screenTopRow = _reflectionVT.ScreenTopRow;
            int bottom = screenTopRow + _reflectionVT.DisplayRows;
            int right = _reflectionVT.DisplayColumns;

            return _reflectionVT.GetText(screenTopRow, 0, bottom, right);
        }

        /// <summary>
        /// Maps ControlKey to the session's VT key codes. Escape and any unlisted key throw
        /// InvalidControlKeyException, PF5 through PF17 throw NotSupportedControlKeyException, and
        /// Insert maps to rcVtInsertHereKey.
        /// </summary>
        private TerminalKeys GetControlKeyCode(ControlKey key)
        {
            switch (key)
            {
                case ControlKey.Enter:
                    return TerminalKeys.rcVtEnterKey;

                case ControlKey.Tab:
                    return TerminalKeys.rcVtTabKey;

                case ControlKey.Escape:
                    throw new Exception(UiPath_Terminal.InvalidControlKeyException);

                case ControlKey.Down:
                    return TerminalKeys.rcVtDownKey;

                case ControlKey.Up:
                    return TerminalKeys.rcVtUpKey;

                case ControlKey.Right:
                    return TerminalKeys.rcVtRightKey;

                case ControlKey.Left:
                    return TerminalKeys.rcVtLeftKey;

                case ControlKey.Insert:
                    return TerminalKeys.rcVtInsertHereKey;

                case ControlKey.F1:
                    return TerminalKeys.rcVtF1Key;

                case ControlKey.F2:
                    return TerminalKeys.rcVtF2Key;

                case ControlKey.F3:
                    return TerminalKeys.rcVtF3Key;

                case ControlKey.F4:
                    return TerminalKeys.rcVtF4Key;

                case ControlKey.F5:
                    return TerminalKeys.rcVtF5Key;

                case ControlKey.F6:
                    return TerminalKeys.rcVtF6Key;

                case ControlKey.F7:
                    return TerminalKeys.rcVtF7Key;

                case ControlKey.F8:
                    return TerminalKeys.rcVtF8Key;

                case ControlKey.F9:
                    return TerminalKeys.rcVtF9Key;

                case ControlKey.F10:
                    return TerminalKeys.rcVtF10Key;

                case ControlKey.F11:
                    return TerminalKeys.rcVtF11Key;

                case ControlKey.F12:
                    return TerminalKeys.rcVtF12Key;

                case ControlKey.F13:
                    return TerminalKeys.rcVtF13Key;

                case ControlKey.F14:
                    return TerminalKeys.rcVtF14Key;

                case ControlKey.F15:
                    return TerminalKeys.rcVtF15Key;

                case ControlKey.F16:
                    return TerminalKeys.rcVtF16Key;

                case ControlKey.F17:
                    return TerminalKeys.rcVtF17Key;

                case ControlKey.F18:
                    return TerminalKeys.rcVtF18Key;

                case ControlKey.F19:
                    return TerminalKeys.rcVtF19Key;

                case ControlKey.F20:
                    return TerminalKeys.rcVtF20Key;

                case ControlKey.PF1:
                    return TerminalKeys.rcVtPF1Key;

                case ControlKey.PF2:
                    return TerminalKeys.rcVtPF2Key;

                case ControlKey.PF3:
                    return TerminalKeys.rcVtPF3Key;

                case ControlKey.PF4:
                    return TerminalKeys.rcVtPF4Key;

                case ControlKey.PF5:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF6:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF7:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF8:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF9:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF10:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF11:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF12:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF13:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF14:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF15:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF16:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                case ControlKey.PF17:
                    throw new Exception(UiPath_Terminal.NotSupportedControlKeyException);

                default:
                    throw new Exception(UiPath_Terminal.InvalidControlKeyException);
            }
        }

        TerminalResultCode LoadTypes()
        {
            // CLSID used to create the session object through COM.
            Guid reflectionVTGuid = new Guid("F29799A0-4B0C-101B-AC7B-04021C007002");

            _reflectionVT = (Session)Activator.CreateInstance(Marshal.GetTypeFromCLSID(reflectionVTGuid));
            // A CLSID that cannot be activated throws from CreateInstance rather than reaching
            // this check, and Connect's catch handles it.
            if (_reflectionVT == null)
            {
                return TerminalResultCode.InvalidOperation;
            }

            return TerminalResultCode.Success;
        }

        private bool InternalConnected
        {
            get
            {
                // The null check comes first, so a released session is never read.
                return _reflectionVT != null && _reflectionVT.Connected;
            }
        }

        /// <summary>
        /// Stops polling before the session is disconnected, quit and released. With no session it
        /// returns NotConnected but still stops any timer. An exception from Disconnect or Quit
        /// leaves _reflectionVT set and propagates to Disconnect, which returns UnexpectedFailure.
        /// </summary>
        public TerminalResultCode InternalDisconnect()
        {
            TerminalResultCode result = TerminalResultCode.Success;

            if (terminalPokeTimer != null)
            {
                terminalPokeTimer.Stop();
                terminalPokeTimer = null;
            }

            if (_reflectionVT != null)
            {
                _reflectionVT.Disconnect();
                _reflectionVT.Quit();
                _reflectionVT = null;
            }
            else
            {
                result = TerminalResultCode.NotConnected;
            }

            return result;
        }
    }
}
