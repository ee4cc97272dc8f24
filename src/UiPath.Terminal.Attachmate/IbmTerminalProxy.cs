/*
 * Adapts a Reflection IBM host terminal session to the product's terminal proxy interfaces. It
 * forwards connection, screen, field, keyboard and color calls to the wrapped IIbmTerminal and
 * turns its return codes, fields and screen colors into the product's own types. Most action
 * methods swallow exceptions and report GenericError or a default value instead. A half-second
 * timer polls the cursor and raises CursorChanged when row or column differ from the previous
 * poll. The timer runs from construction, stops on disconnect or close and restarts on connect,
 * while keys sent through the screen are re-raised as KeysSent.
 */
using System;
using System.Drawing;
using System.Timers;
using Attachmate.Reflection;
using Attachmate.Reflection.Emulation.IbmHosts;
using Attachmate.Reflection.Framework;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Properties;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.Attachmate;

internal class IbmTerminalProxy : ITerminalProxy, ITerminalActions
{
    private IIbmTerminal reflectionTerminal;

    /// <summary>
    /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so CursorChanged subscribers
    /// fed by the poll may be called off the caller's thread.
    /// </summary>
    private Timer pollingTimer;

    /// <summary>
    /// Both start at 0, while the screen positions used here begin at 1 (GetScreen reads from row
    /// 1, column 1), so the first poll normally reports a change.
    /// </summary>
    private int lastCursorRow;

    private int lastCursorColumn;

    internal IbmTerminalProxy(IIbmTerminal reflectionTerminal)
    {
        this.reflectionTerminal = reflectionTerminal;
        pollingTimer = new Timer();
        // 500 ms between polls; Enabled starts polling immediately, before any connect, and
        // AutoReset keeps it repeating until StopTimer runs.
        pollingTimer.Interval = 500.0;
        pollingTimer.Enabled = true;
        pollingTimer.AutoReset = true;
        pollingTimer.Elapsed += TimerElapsed;
        // These handlers stay attached to the wrapped terminal for the proxy's lifetime, and none
        // is ever removed.
        reflectionTerminal.AfterDisconnect += StopTimer;
        reflectionTerminal.Closed += StopTimer;
        reflectionTerminal.AfterConnect += StartTimer;
        reflectionTerminal.Screen.AfterSendKeys += RaiseKeySent;
    }

    /// <summary>
    /// Connected, Disconnected and Closed hand the subscriber straight to the wrapped terminal, so
    /// the sender each handler receives is whatever the library passes rather than this proxy.
    /// </summary>
    public event EventHandler Connected
    {
        add
        {
            reflectionTerminal.AfterConnect += value;
        }
        remove
        {
            reflectionTerminal.AfterConnect -= value;
        }
    }

    public event EventHandler Disconnected
    {
        add
        {
            reflectionTerminal.AfterDisconnect += value;
        }
        remove
        {
            reflectionTerminal.AfterDisconnect -= value;
        }
    }

    public event EventHandler Closed
    {
        add
        {
            reflectionTerminal.Closed += value;
        }
        remove
        {
            reflectionTerminal.Closed -= value;
        }
    }

    /// <summary>
    /// Backing event for cursor moves detected by polling; only TimerElapsed raises it.
    /// </summary>
    private event EventHandler _cursorChanged;

    /// <inheritdoc />
    public event EventHandler CursorChanged
    {
        // One subscriber is attached to three sources: the timer poll, keyboard unlock and
        // keyboard lock. A handler can therefore fire on a lock change with no cursor move, and
        // remove must detach from all three to match.
        add
        {
            _cursorChanged += value;
            reflectionTerminal.Screen.KeyboardUnlocked += value;
            reflectionTerminal.Screen.KeyboardLocked += value;
        }
        remove
        {
            _cursorChanged -= value;
            reflectionTerminal.Screen.KeyboardUnlocked -= value;
            reflectionTerminal.Screen.KeyboardLocked -= value;
        }
    }

    public event EventHandler ScreenChanged
    {
        add
        {
            reflectionTerminal.Screen.ScreenChanged += value;
        }
        remove
        {
            reflectionTerminal.Screen.ScreenChanged -= value;
        }
    }

    /// <summary>
    /// Raised from RaiseKeySent whenever the screen reports keys were sent.
    /// </summary>
    public event KeysSentEventHandler? KeysSent;

    /// <inheritdoc />
    public object InnerTerminal => reflectionTerminal;

    /// <inheritdoc />
    public bool IsConnected => reflectionTerminal?.IsConnected ?? false;

    /// <inheritdoc />
    public string? SessionFilePath => ((IControl)reflectionTerminal)?.SessionFilePath;

    /// <inheritdoc />
    public string? Host
    {
        get
        {
            return reflectionTerminal.HostAddress;
        }
        set
        {
            reflectionTerminal.HostAddress = value;
        }
    }

    /// <inheritdoc />
    public int Port
    {
        get
        {
            return reflectionTerminal.Port;
        }
        set
        {
            reflectionTerminal.Port = value;
        }
    }

    /// <inheritdoc />
    public int CursorRow => reflectionTerminal.Screen.CursorRow;

    /// <inheritdoc />
    public int CursorColumn => reflectionTerminal.Screen.CursorColumn;

    /// <inheritdoc />
    public ReturnCode Connect()
    {
        return reflectionTerminal.Connect();
    }

    /// <inheritdoc />
    public void Disconnect()
    {
        reflectionTerminal.Disconnect();
    }

    /// <inheritdoc />
    public Data.TerminalField GetField(int row, int column)
    {
        return ConvertField(reflectionTerminal.Screen.GetField(row, column));
    }

    /// <inheritdoc />
    public ScreenData GetScreen()
    {
        // If any step throws, the partly filled ScreenData is returned without Error being set to
        // Success, so callers must check Error rather than assume the other members are complete.
        ScreenData result = new ScreenData();
        try
        {
            // Only input fields are fetched; a null array yields an empty Fields array instead of
            // a failure.
            HostField[] allFields = reflectionTerminal.Screen.GetFields(FieldType.OnlyInput);
            result.Fields = new Data.TerminalField[allFields?.Length ?? 0];
            for (int i = 0; i < result.Fields.Length; i++)
            {
                result.Fields[i] = ConvertField(allFields[i]);
            }
            result.Cursor = new CursorPosition(reflectionTerminal.Screen.CursorRow, reflectionTerminal.Screen.CursorColumn);
            result.Size = new ScreenSize(reflectionTerminal.Screen.Rows, reflectionTerminal.Screen.Columns);
            // Reads the whole screen as one string from row 1, column 1 with length Rows*Columns;
            // for example, 24 rows by 80 columns requests 1920 characters.
            result.RawText = reflectionTerminal.Screen.GetText(1, 1, reflectionTerminal.Screen.Rows * reflectionTerminal.Screen.Columns);
            result.Error = TerminalResultCode.Success;
        }
        catch (Exception)
        {
        }
        return result;
    }

    /// <inheritdoc />
    public TerminalResultCode MoveCursor(int row, int column)
    {
        try
        {
            // The library's ReturnCode is mapped through ToResultCode, and any exception becomes
            // GenericError.
            return reflectionTerminal.Screen.MoveCursorTo(row, column).ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode SetField(Data.TerminalField criteria, string text, out string actualText)
    {
        // actualText stays empty unless PutText reports Success.
        actualText = string.Empty;
        try
        {
            // Only the field's RowStart and ColStart are used, with the text's own length; for
            // "ABC" at (5,10), three characters are written and the same three are read back for
            // the caller to compare. A null text throws here and ends as GenericError.
            ReturnCode returnCode = reflectionTerminal.Screen.PutText(text, criteria.RowStart, criteria.ColStart, text.Length);
            if (ReturnCode.Success == returnCode)
            {
                actualText = reflectionTerminal.Screen.GetText(criteria.RowStart, criteria.ColStart, text.Length);
            }
            return returnCode.ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode WaitText(Data.TerminalField? criteria, string text, bool matchCase, int timeout)
    {
        try
        {
            // matchCase false selects the case-insensitive comparison.
            TextComparisonOption comparisonOption = ((!matchCase) ? TextComparisonOption.EqualsIgnoreCase : TextComparisonOption.Equals);
            if (criteria != null)
            {
                // With a field, the wait targets text at the field's start position; without one,
                // it covers the whole screen from (1,1) to (Rows, Columns). The timeout is passed
                // through unchanged.
                return reflectionTerminal.Screen.WaitForText(timeout, text, criteria.RowStart, criteria.ColStart, comparisonOption).ToResultCode();
            }
            return reflectionTerminal.Screen.WaitForText(timeout, text, 1, 1, reflectionTerminal.Screen.Rows, reflectionTerminal.Screen.Columns, comparisonOption).ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode SendKeys(string keys)
    {
        try
        {
            return reflectionTerminal.Screen.SendKeys(keys).ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode SendControlKey(ControlKey key)
    {
        try
        {
            // GetControlKeyCode throws for an unmapped key, and the catch below turns that into
            // GenericError.
            ControlKeyCode code = GetControlKeyCode(key);
            return reflectionTerminal.Screen.SendControlKey(code).ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode WaitScreenReady(int timeout)
    {
        // Returns ConnectionLost before touching the screen when no connection is reported.
        if (!IsConnected)
        {
            return TerminalResultCode.ConnectionLost;
        }
        try
        {
            // The timeout is divided by 1000 with integer division before being passed, so 2500
            // becomes 2 and anything below 1000 becomes 0.
            return reflectionTerminal.Screen.WaitForHostSettle(timeout / 1000, 0).ToResultCode();
        }
        catch (Exception)
        {
        }
        return TerminalResultCode.GenericError;
    }

    /// <inheritdoc />
    public TerminalResultCode WaitKbEnabled(int timeout)
    {
        if (!IsConnected)
        {
            return TerminalResultCode.ConnectionLost;
        }
        try
        {
            // The condition is "keyboard not locked"; a false result from the wait means the
            // keyboard was still locked when the timeout ran out.
            if (!Utils.WaitUntilConditionOrTimeout(() => !reflectionTerminal.Screen.IsKeyboardLocked, timeout, 50))
            {
                return TerminalResultCode.ScreenNotReady;
            }
            return TerminalResultCode.Success;
        }
        catch (Exception)
        {
        }
        // Unlike the other actions, an exception here reports ScreenNotReady rather than
        // GenericError.
        return TerminalResultCode.ScreenNotReady;
    }

    /// <inheritdoc />
    public Color GetColorAtPosition(int row, int column)
    {
        try
        {
            // A failed read returns Black, whereas an unlisted color inside ConvertColor yields
            // White.
            return ConvertColor(reflectionTerminal.Screen.GetCharacterForegroundColor(row, column));
        }
        catch (Exception)
        {
        }
        return Color.Black;
    }

    /// <summary>
    /// Compares the current cursor with the last polled values and stores the new ones before
    /// raising the event, so each distinct position is reported once per change.
    /// </summary>
    private void TimerElapsed(object? sender, ElapsedEventArgs e)
    {
        int cursorRow = CursorRow;
        int cursorColumn = CursorColumn;
        if (cursorRow != lastCursorRow || cursorColumn != lastCursorColumn)
        {
            lastCursorRow = cursorRow;
            lastCursorColumn = cursorColumn;
            this._cursorChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The timer is only stopped, so a later connect starts polling again.
    /// </summary>
    private void StopTimer(object? sender, EventArgs e)
    {
        try
        {
            // The null-conditional call and the empty catch keep failures here from propagating
            // out of the terminal's disconnect or close event.
            pollingTimer?.Stop();
        }
        catch
        {
        }
    }

    private void StartTimer(object? sender, EventArgs args)
    {
        try
        {
            // Restarts the same timer instance, so polling resumes after a reconnect.
            pollingTimer.Start();
        }
        catch
        {
        }
    }

    private void RaiseKeySent(object sender, AfterSendKeysEventArgs args)
    {
        // The sender is forwarded from the screen's event, not replaced with this proxy.
        KeysSent?.Invoke(sender, new UKeysSentEventArgs(args.Key, args.Row, args.Column));
    }

    /// <summary>
    /// Maps the product's ControlKey to Reflection's ControlKeyCode. Several names differ, for
    /// example Tab→NextField, FieldPlus→IncrementField and EndOfField→Erf, and any value not listed
    /// throws with the resource message.
    /// </summary>
    private static ControlKeyCode GetControlKeyCode(ControlKey key)
    {
        switch (key)
        {
            case ControlKey.Tab:
                return ControlKeyCode.NextField;
            case ControlKey.ShiftTab:
                return ControlKeyCode.PreviousField;
            case ControlKey.FieldExit:
                return ControlKeyCode.Exit;
            case ControlKey.FieldMark:
                return ControlKeyCode.Mark;
            case ControlKey.InsertToggle:
                return ControlKeyCode.Insert;
            case ControlKey.KatakanaShift:
                return ControlKeyCode.Kana;
            case ControlKey.Up:
                return ControlKeyCode.Up;
            case ControlKey.Down:
                return ControlKeyCode.Down;
            case ControlKey.Left:
                return ControlKeyCode.Left;
            case ControlKey.ShiftUp:
                return ControlKeyCode.UpSelect;
            case ControlKey.ShiftDown:
                return ControlKeyCode.DownSelect;
            case ControlKey.ShiftLeft:
                return ControlKeyCode.LeftSelect;
            case ControlKey.ShiftRight:
                return ControlKeyCode.RightSelect;
            case ControlKey.CtrlUp:
                return ControlKeyCode.CtrlUp;
            case ControlKey.CtrlDown:
                return ControlKeyCode.CtrlDown;
            case ControlKey.CtrlLeft:
                return ControlKeyCode.CtrlLeft;
            case ControlKey.CtrlRight:
                return ControlKeyCode.CtrlRight;
            case ControlKey.Enter:
                return ControlKeyCode.Enter;
            case ControlKey.Clear:
                return ControlKeyCode.Clear;
            case ControlKey.Reset:
                return ControlKeyCode.Reset;
            case ControlKey.NewLine:
                return ControlKeyCode.NewLine;
            case ControlKey.Jump:
                return ControlKeyCode.Jump;
            case ControlKey.Backspace:
                return ControlKeyCode.Backspace;
            case ControlKey.PopUp:
                return ControlKeyCode.Popup;
            case ControlKey.Print:
                return ControlKeyCode.Print;
            case ControlKey.RollUp:
                return ControlKeyCode.RollUp;
            case ControlKey.RollDown:
                return ControlKeyCode.RollDown;
            case ControlKey.Copy:
                return ControlKeyCode.Copy;
            case ControlKey.FieldPlus:
                return ControlKeyCode.IncrementField;
            case ControlKey.FieldMinus:
                return ControlKeyCode.DecrementField;
            case ControlKey.Cut:
                return ControlKeyCode.Cut;
            case ControlKey.Paste:
                return ControlKeyCode.Paste;
            case ControlKey.CutAppend:
                return ControlKeyCode.CutAppend;
            case ControlKey.System:
                return ControlKeyCode.SystemRequest;
            case ControlKey.Delete:
                return ControlKeyCode.Delete;
            case ControlKey.Dup:
                return ControlKeyCode.Dup;
            case ControlKey.Home:
                return ControlKeyCode.Home;
            case ControlKey.Right:
                return ControlKeyCode.Right;
            case ControlKey.Test:
                return ControlKeyCode.TestRequest;
            case ControlKey.Attention:
                return ControlKeyCode.Attention;
            case ControlKey.ErrorReset:
                return ControlKeyCode.ErrorReset;
            case ControlKey.PreviousPage:
                return ControlKeyCode.PreviousPage;
            case ControlKey.NextPage:
                return ControlKeyCode.NextPage;
            case ControlKey.ShiftHome:
                return ControlKeyCode.HomeSelect;
            case ControlKey.EndOfField:
                return ControlKeyCode.Erf;
            default:
                throw new Exception(UiPath_Terminal.InvalidControlKeyException);
        }
    }

    private static Data.TerminalField? ConvertField(HostField? field)
    {
        // Casting to object forces a plain reference null check that ignores any overloaded == on
        // HostField.
        if ((object)field == null)
        {
            return null;
        }
        // Copies position, text, length and attribute flags, and stores the foreground color as an
        // ARGB int via ConvertColor.
        return new Data.TerminalField
        {
            RowStart = field.StartRow,
            ColStart = field.StartColumn,
            RowEnd = field.EndRow,
            ColEnd = field.EndColumn,
            Text = field.Text,
            Length = field.Length,
            Modified = field.IsModified,
            Protected = field.IsProtectedField,
            LightPen = field.IsLightPenField,
            Visible = field.IsVisible,
            ForegroundColor = ConvertColor(field.ForegroundColor).ToArgb()
        };
    }

    private static Color ConvertColor(ScreenColor screenColor)
    {
        // Both Blue and BlueHighIntensity map to LightSkyBlue, and any screen color not listed
        // falls back to White.
        return screenColor switch
        {
            ScreenColor.BlueHighIntensity => Color.LightSkyBlue,
            ScreenColor.Black => Color.Black,
            ScreenColor.Blue => Color.LightSkyBlue,
            ScreenColor.RedLowIntensity => Color.Red,
            ScreenColor.PinkHighIntensity => Color.Pink,
            ScreenColor.GreenLowIntensity => Color.Lime,
            ScreenColor.TurquoiseHighIntensity => Color.Turquoise,
            ScreenColor.YellowLowIntensity => Color.Yellow,
            ScreenColor.White => Color.White,
            ScreenColor.DarkGrey => Color.Gray,
            ScreenColor.DarkBlue => Color.DarkBlue,
            ScreenColor.OrangeLowIntensity => Color.Orange,
            ScreenColor.PurpleLowIntensity => Color.Purple,
            ScreenColor.GreenHighIntensity => Color.PaleGreen,
            ScreenColor.TurquoiseLowIntensity => Color.PaleTurquoise,
            _ => Color.White,
        };
    }
}
