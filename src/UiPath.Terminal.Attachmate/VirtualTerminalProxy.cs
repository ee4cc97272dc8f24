/*
 * Adapts an OpenSystems terminal from the Reflection emulation library to the program's terminal
 * interfaces by forwarding connection, text, key and wait calls to the wrapped object and turning
 * its return codes into TerminalResultCode values with ToResultCode. The wrapped screen is read
 * rather than watched, so a repeating 500 ms timer compares the cursor position and screen text
 * with the last values seen and raises CursorChanged and ScreenChanged when either differs. The
 * timer follows the connection: it starts on Connected and stops on Disconnected or Closed.
 * Dispose detaches these handlers and releases the timer. MoveCursor and SetField report
 * UnsupportedOperation, and screens come back as padded text with no fields.
 */
using Attachmate.Reflection.Emulation;
using System;
using System.Drawing;
using Attachmate.Reflection;
using Attachmate.Reflection.Emulation.OpenSystems;
using Attachmate.Reflection.Framework;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Properties;
using UiPath.Terminal.Service;
using System.Text;
using System.Timers;

namespace UiPath.Terminal.Attachmate
{
    /// <summary>
    /// Implementation of <see cref="ITerminalProxy"/> for Virtual Terminals.
    /// </summary>
    internal class VirtualTerminalProxy : ITerminalProxy, ITerminalActions, IDisposable
    {
        /// <summary>
        /// The wrapped terminal that every member reads or writes; the proxy subscribes to its
        /// events but does not dispose it.
        /// </summary>
        private global::Attachmate.Reflection.Emulation.OpenSystems.ITerminal reflectionTerminal = null;
        private Timer pollingTimer = null;
        /// <summary>
        /// Cursor position from the last poll; because it starts at 0,0, the first poll raises
        /// CursorChanged unless the cursor is at row 0, column 0.
        /// </summary>
        private int lastCursorRow = 0;
        private int lastCursorColumn = 0;
        /// <summary>
        /// Unpadded text from the last read by either the poll or GetScreen; it starts null, so the
        /// first poll raises ScreenChanged for any non-null text.
        /// </summary>
        private string lastScreenText = null;
        
        internal VirtualTerminalProxy(global::Attachmate.Reflection.Emulation.OpenSystems.ITerminal reflectionTerminal)
        {
            this.reflectionTerminal = reflectionTerminal;
            // Enabled at once so a terminal that is already connected is polled; from then on the
            // Connected, Disconnected and Closed handlers below start and stop it.
            pollingTimer = new Timer();
            pollingTimer.Interval = 500;
            pollingTimer.Enabled = true;
            pollingTimer.AutoReset = true;
            pollingTimer.Elapsed += TimerElapsed;
            reflectionTerminal.Disconnected += StopTimer;
            reflectionTerminal.Closed += StopTimer;
            reflectionTerminal.Connected += StartTimer;
            // Keystrokes reported by the screen are re-raised as KeysSent with the proxy's own
            // argument type.
            reflectionTerminal.Screen.KeysSent += RaiseKeySent;
        }

        /// <inheritdoc/>
        public event EventHandler Connected
        {
            // Each subscriber is wrapped in a ConnectionEventHandler built from its Invoke method;
            // remove builds an equal delegate from the same target and method, so unsubscribing
            // finds the one that was added.
            add { reflectionTerminal.Connected += new ConnectionEventHandler(value.Invoke); }
            remove { reflectionTerminal.Connected -= new ConnectionEventHandler(value.Invoke); }
        }

        /// <inheritdoc/>
        public event EventHandler Disconnected
        {
            add { reflectionTerminal.Disconnected += new ConnectionEventHandler(value.Invoke); }
            remove { reflectionTerminal.Disconnected -= new ConnectionEventHandler(value.Invoke); }
        }

        /// <inheritdoc/>
        public event EventHandler Closed
        {
            add { reflectionTerminal.Closed += value; }
            remove { reflectionTerminal.Closed -= value; }
        }

        private event EventHandler _cursorChanged;

        /// <inheritdoc/>
        public event EventHandler CursorChanged
        {
            add
            {
                _cursorChanged += value;
                // Subscribers also hear keyboard lock and unlock on the screen, in addition to the
                // cursor moves found by polling.
                reflectionTerminal.Screen.KeyboardLocked += new EventHandler(value);
                reflectionTerminal.Screen.KeyboardUnlocked += new EventHandler(value);
            }
            remove
            {
                _cursorChanged -= value;
                reflectionTerminal.Screen.KeyboardLocked -= new EventHandler(value);
                reflectionTerminal.Screen.KeyboardUnlocked -= new EventHandler(value);
            }
        }
        /// <summary>
        /// Raised from the timer's Elapsed handler, which runs on a thread-pool thread, and once
        /// when a connection is made.
        /// </summary>
        public event EventHandler ScreenChanged;

        /// <summary>
        /// Using event instead of Func due to thread critical on .NET Framework
        /// </summary>
        public event KeysSentEventHandler KeysSent;

        /// <inheritdoc/>
        public Object InnerTerminal => reflectionTerminal;

        /// <inheritdoc/>
        public bool IsConnected => (reflectionTerminal != null) && (reflectionTerminal.IsConnected);

        /// <inheritdoc/>
        public string SessionFilePath => ((IControl)reflectionTerminal)?.SessionFilePath;

        /// <inheritdoc/>
        public string Host
        {
            get => ((IConnectionSettingsTelnet)reflectionTerminal.ConnectionSettings).HostAddress;
            set => ((IConnectionSettingsTelnet)reflectionTerminal.ConnectionSettings).HostAddress = value;
        }

        /// <inheritdoc/>
        public int Port
        {
            get => ((IConnectionSettingsTelnet)reflectionTerminal.ConnectionSettings).TelnetPort;
            set => ((IConnectionSettingsTelnet)reflectionTerminal.ConnectionSettings).TelnetPort = value;
        }

        /// <inheritdoc/>
        public int CursorRow => reflectionTerminal.Screen.CursorRow;

        /// <inheritdoc/>
        public int CursorColumn => reflectionTerminal.Screen.CursorColumn;

        /// <inheritdoc/>
        public TerminalField GetField(int row, int column) => null;

        /// <inheritdoc/>
        public ReturnCode Connect() => reflectionTerminal.Connect();

        /// <inheritdoc/>
        public void Disconnect()
        {
            reflectionTerminal?.Disconnect();
        }

        /// <inheritdoc/>
        public ScreenData GetScreen()
        {
            var result = new ScreenData();
            try
            {
                var _screen = reflectionTerminal.Screen;
                // Reads the whole visible area, starting at the top screen row and column 1 and
                // spanning all display rows and columns.
                result.RawText = _screen.GetText(_screen.ScreenTopRow, 1, _screen.DisplayRows, _screen.DisplayColumns);
                // Stores the text before padding, in the same form the poll reads, so the next
                // poll does not raise ScreenChanged for a screen the caller has already read.
                lastScreenText = result.RawText;
                var builder = new StringBuilder();
                foreach (var line in result.RawText.Split( new string[] { Environment.NewLine }, StringSplitOptions.None ) )
                {
                    // Short lines are padded to full width: with 80 columns, a 75-character line
                    // gains 5 spaces, so every row has the same length.
                    if( line.Length < _screen.DisplayColumns )
                    {
                        builder.AppendLine( line.PadRight( _screen.DisplayColumns ) );
                    }
                    else
                    {
                        builder.AppendLine( line );
                    }
                }
                result.RawText = builder.ToString();
                // No field data is taken from this terminal, so callers always get an empty field
                // array.
                result.Fields = new TerminalField[0];
                result.Cursor = new CursorPosition(reflectionTerminal.Screen.CursorRow, reflectionTerminal.Screen.CursorColumn);
                result.Size = new ScreenSize(reflectionTerminal.Screen.DisplayRows, reflectionTerminal.Screen.DisplayColumns);
                result.Error = TerminalResultCode.Success;
            }
            catch (Exception)
            {
            }
            // If any step throws, the partly filled result is returned and Error is never set to
            // Success.
            return result;
        }

        /// <inheritdoc/>
        public TerminalResultCode MoveCursor(int row, int column) => TerminalResultCode.UnsupportedOperation;

        /// <inheritdoc/>
        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            actualText = "";
            return TerminalResultCode.UnsupportedOperation;
        }

        /// <inheritdoc/>
        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            try
            {
                // Only a whole-screen wait is possible here, so any field criteria is refused
                // before the wrapped terminal is called.
                if (criteria != null) return TerminalResultCode.UnsupportedOperation;
                var code = reflectionTerminal.Screen.WaitForString(text, timeout);
                return code.ToResultCode();
            }
            catch (Exception)
            {
            }
            return TerminalResultCode.OperationFailed;
        }

        /// <inheritdoc/>
        public TerminalResultCode SendKeys(string keys)
        {
            try
            {
                // Any exception from the wrapped call becomes OperationFailed below.
                return reflectionTerminal.Screen.SendKeys(keys).ToResultCode();
            }
            catch (Exception)
            {
            }
            return TerminalResultCode.OperationFailed;
        }

        /// <inheritdoc/>
        public TerminalResultCode SendControlKey(ControlKey key)
        {
            try
            {
                // An unmapped key throws here, and that exception is turned into OperationFailed
                // by the catch below.
                var attKey = GetControlKeyCode(key);
                return reflectionTerminal.Screen.SendControlKey(attKey).ToResultCode();
            }
            catch (Exception)
            {
            }
            return TerminalResultCode.OperationFailed;
        }

        /// <inheritdoc/>
        public TerminalResultCode WaitScreenReady(int timeout)
        {
            if (!IsConnected) return TerminalResultCode.NotConnected;
            try
            {
                // The timeout is divided by 1000 with integer division: 2500 becomes 2, and any
                // value under 1000 becomes 0.
                return reflectionTerminal.Screen.WaitForHostSettle( timeout / 1000, 0 ).ToResultCode();
            }
            catch (Exception)
            {
            }
            return TerminalResultCode.OperationFailed;
        }

        /// <inheritdoc/>
        public TerminalResultCode WaitKbEnabled(int timeout)
        {
            // Unlocks input on the wrapped screen instead of waiting for it, and reports Success
            // whatever the timeout.
            reflectionTerminal.Screen.UnlockInput();
            return TerminalResultCode.Success;
        }

        /// <inheritdoc/>
        public Color GetColorAtPosition(int row, int column) => throw new NotImplementedException(string.Format(UiPath_Terminal.ColorNotImplementedFormat, UiPath_Terminal.AttachmateReflectionProvider));
        private void TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            // Cursor check first: both coordinates are stored together, so a move on either axis
            // raises CursorChanged exactly once per poll.
            int cursorPositionRow = CursorRow;
            int cursorPositionColumn = CursorColumn;
            if (cursorPositionRow != lastCursorRow || cursorPositionColumn != lastCursorColumn)
            {
                lastCursorRow = cursorPositionRow;
                lastCursorColumn = cursorPositionColumn;
                _cursorChanged?.Invoke(this, EventArgs.Empty);
            }
            var _screen = reflectionTerminal.Screen;
            // Same region as GetScreen and likewise unpadded, so both compare equal to
            // lastScreenText when nothing changed.
            var screenText = _screen.GetText(_screen.ScreenTopRow, 1, _screen.DisplayRows, _screen.DisplayColumns);
            if (!string.Equals(lastScreenText, screenText))
            {
                lastScreenText = screenText;
                ScreenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void StopTimer(Object sender, EventArgs e)
        {
            // The null check keeps this harmless once Dispose has cleared the timer, and any
            // exception from Stop is ignored.
            try { pollingTimer?.Stop(); } catch { }
        }

        private void StartTimer(Object sender, ConnectionEventArgs args)
        {
            // Raising ScreenChanged right after connecting lets listeners read the first screen
            // without waiting for a poll to see a difference.
            try { pollingTimer.Start(); ScreenChanged?.Invoke(this, EventArgs.Empty); } catch { }
        }

        /// <summary>
        /// The original sender is passed on, not the proxy, together with the key and its row and
        /// column.
        /// </summary>
        private void RaiseKeySent(Object sender, KeysSentEventArgs args) => KeysSent?.Invoke(sender, new UKeysSentEventArgs(args.Key, args.Row, args.Column));

        /// <summary>
        /// Maps the program's control keys onto the emulator's key codes; F1 to F24 go to PF1 to
        /// PF24, and any key not listed throws.
        /// </summary>
        internal static ControlKeyCode GetControlKeyCode(ControlKey key)
        {
            switch (key)
            {
                case ControlKey.Backspace: return ControlKeyCode.BACKSPACE;
                case ControlKey.Delete: return ControlKeyCode.DEL;
                case ControlKey.Down: return ControlKeyCode.DN;
                case ControlKey.End: return ControlKeyCode.END;
                case ControlKey.Enter: return ControlKeyCode.ENTER;
                case ControlKey.Escape: return ControlKeyCode.ESCAPE;
                case ControlKey.Home: return ControlKeyCode.HOME;
                case ControlKey.Insert: return ControlKeyCode.INSERT;
                case ControlKey.Left: return ControlKeyCode.LEFT;
                case ControlKey.PageDown: return ControlKeyCode.PG_DOWN;
                case ControlKey.PageUp: return ControlKeyCode.PG_UP;
                case ControlKey.Right: return ControlKeyCode.RIGHT;
                case ControlKey.Tab: return ControlKeyCode.TAB;
                case ControlKey.Up: return ControlKeyCode.UP;
                case ControlKey.F1: return ControlKeyCode.PF1;
                case ControlKey.F2: return ControlKeyCode.PF2;
                case ControlKey.F3: return ControlKeyCode.PF3;
                case ControlKey.F4: return ControlKeyCode.PF4;
                case ControlKey.F5: return ControlKeyCode.PF5;
                case ControlKey.F6: return ControlKeyCode.PF6;
                case ControlKey.F7: return ControlKeyCode.PF7;
                case ControlKey.F8: return ControlKeyCode.PF8;
                case ControlKey.F9: return ControlKeyCode.PF9;
                case ControlKey.F10: return ControlKeyCode.PF10;
                case ControlKey.F11: return ControlKeyCode.PF11;
                case ControlKey.F12: return ControlKeyCode.PF12;
                case ControlKey.F13: return ControlKeyCode.PF13;
                case ControlKey.F14: return ControlKeyCode.PF14;
                case ControlKey.F15: return ControlKeyCode.PF15;
                case ControlKey.F16: return ControlKeyCode.PF16;
                case ControlKey.F17: return ControlKeyCode.PF17;
                case ControlKey.F18: return ControlKeyCode.PF18;
                case ControlKey.F19: return ControlKeyCode.PF19;
                case ControlKey.F20: return ControlKeyCode.PF20;
                case ControlKey.F21: return ControlKeyCode.PF21;
                case ControlKey.F22: return ControlKeyCode.PF22;
                case ControlKey.F23: return ControlKeyCode.PF23;
                case ControlKey.F24: return ControlKeyCode.PF24;
                case ControlKey.ClearScreen: return ControlKeyCode.CLEAR;
                case ControlKey.SystemRequest: return ControlKeyCode.ATTN;
                case ControlKey.Reset: return ControlKeyCode.RE_ENTER;
                case ControlKey.ReverseTab: return ControlKeyCode.BTAB;
                // These field-navigation keys reuse codes already assigned above: ParsePrompt
                // sends TAB, FieldExit sends END, NextField sends DN and PreviousField sends UP.
                case ControlKey.ParsePrompt: return ControlKeyCode.TAB;
                case ControlKey.FieldExit: return ControlKeyCode.END;
                case ControlKey.NextField: return ControlKeyCode.DN;
                case ControlKey.PreviousField: return ControlKeyCode.UP;
                case ControlKey.ClearField: return ControlKeyCode.CTRL_BACKSLASH;
                default:
                    // Callers such as SendControlKey catch this and return OperationFailed.
                    throw new Exception(UiPath_Terminal.InvalidControlKeyException);
            }
        }

        public void Dispose()
        {
            // The timer is released and this proxy's handlers leave the terminal, which lives on.
            reflectionTerminal.Disconnected -= StopTimer;
            reflectionTerminal.Closed -= StopTimer;
            reflectionTerminal.Connected -= StartTimer;
            reflectionTerminal.Screen.KeysSent -= RaiseKeySent;
            // Clearing the field after disposal leaves StopTimer's null check to skip the timer if
            // it runs later.
            pollingTimer?.Dispose();
            pollingTimer = null;
        }
    }
}
