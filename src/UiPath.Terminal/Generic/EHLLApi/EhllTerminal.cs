/*
 * Drives a terminal emulator through its EHLLAPI library via EhllBridge. Connect creates and
 * attaches the bridge, turns on the library's host and communication notifications, and starts a
 * background thread. That thread polls every 100 ms and raises screen, cursor and connection
 * events until Disconnect or a reported lost link clears the connected flag. Commands go straight
 * to the bridge that Connect created, and control keys are translated into the library's key
 * mnemonics and sent as keys. WaitText is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Events;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.Generic.EHLLApi
{
    /// <summary>
    /// <see cref="ITerminalClient"/> over an emulator's EHLLAPI library, through <see cref="EhllBridge"/>.
    /// </summary>
    public class EhllTerminal : ITerminalClient
    {
        /// <summary>
        /// Milliseconds between two queries for host, communication and cursor changes.
        /// </summary>
        private const int POLL_INTERVAL = 100;

        private static readonly Dictionary<ControlKey, string> KeyMnemonics = new Dictionary<ControlKey, string>
        {
            [ControlKey.Transmit] = "@E", [ControlKey.Tab] = "@T", [ControlKey.BackTab] = "@B", [ControlKey.Down] = "@V",
            [ControlKey.Up] = "@U", [ControlKey.Right] = "@Z", [ControlKey.Left] = "@L", [ControlKey.Insert] = "@I",
            [ControlKey.F1] = "@1", [ControlKey.F2] = "@2", [ControlKey.F3] = "@3", [ControlKey.F4] = "@4", [ControlKey.F5] = "@5",
            [ControlKey.F6] = "@6", [ControlKey.F7] = "@7", [ControlKey.F8] = "@8", [ControlKey.F9] = "@9", [ControlKey.F10] = "@a",
            [ControlKey.F11] = "@b", [ControlKey.F12] = "@c", [ControlKey.F13] = "@d", [ControlKey.F14] = "@e", [ControlKey.F15] = "@f",
            [ControlKey.F16] = "@g", [ControlKey.F17] = "@h", [ControlKey.F18] = "@i", [ControlKey.F19] = "@j", [ControlKey.F20] = "@k",
            [ControlKey.F21] = "@l", [ControlKey.F22] = "@m", [ControlKey.F23] = "@n", [ControlKey.F24] = "@o",
            [ControlKey.PA1] = "@x", [ControlKey.PA2] = "@y", [ControlKey.PA3] = "@z", [ControlKey.Clear] = "@C", [ControlKey.Reset] = "@R",
            [ControlKey.Attention] = "@A@Q", [ControlKey.BackSpace] = "@<", [ControlKey.Home] = "@0", [ControlKey.Delete] = "@D",
            [ControlKey.PageDown] = "@v", [ControlKey.PageUp] = "@u", [ControlKey.EraseEOF] = "@F", [ControlKey.EraseInput] = "@A@F",
            [ControlKey.Return] = "@N", [ControlKey.System] = "@A@H",
        };

        /// <summary>
        /// Replaced by a new bridge on every Connect.
        /// </summary>
        private EhllBridge _bridge;
        private Thread _pollThread;
        /// <summary>
        /// Volatile because the poll thread reads it and also clears it, while Connect and
        /// Disconnect write it from the caller's thread.
        /// </summary>
        private volatile bool _connected;

        public event ScreenChangedEventHandler ScreenChanged;
        public event FieldChangedEventHandler FieldChanged;
        public event CursorChangedEventHandler CursorChanged;
        public event ConnectionChangedEventHandler ConnectionChanged;
        public event TerminalErrorEventHandler TerminalErrorRaised;
        /// <summary>
        /// Handlers added here are dropped, so this event is never raised.
        /// </summary>
        public event ControlKeyReceivedEventHandler ControlKeyReceived { add { } remove { } }

        public bool Connected => _connected;

        public TerminalResultCode Connect(ConnectionData connectionData)
        {
            Log.Instance.Trace("EhllTerminal.Connect");

            _bridge = new EhllBridge(connectionData.EhllEnhanced);
            TerminalResultCode result = _bridge.Initialize(connectionData.EhllDll, connectionData.EhllFunction, connectionData.EhllEncoding);
            if (TerminalResultCode.Success == result)
            {
                // Reached only when Initialize succeeded. If attaching fails, the bridge is
                // released and the caller gets EhllErrAttach in place of whatever code Attach
                // returned.
                result = _bridge.Attach(connectionData.EhllSession);
                if (TerminalResultCode.Success != result)
                {
                    _bridge.Release();
                    result = TerminalResultCode.EhllErrAttach;
                }
            }
            if (TerminalResultCode.Success != result)
            {
                Log.Instance.Error("EhllTerminal.Connect error: {0}", result);
                // A failure is both raised as TerminalErrorRaised and returned, so a caller
                // listening to the event also sees it.
                TerminalErrorRaised?.Invoke(this, new TerminalErrorEventArgs(result));
                return result;
            }

            _bridge.StartNotification();
            _bridge.StartCommNotification();
            // The flag is set before the thread starts, so the poll loop's first while check
            // passes.
            _connected = true;
            _pollThread = new Thread(Poll) { IsBackground = true };
            _pollThread.Start();
            return TerminalResultCode.Success;
        }

        public TerminalResultCode Disconnect()
        {
            Log.Instance.Trace("EhllTerminal.Disconnect");
            // Also taken after the poll thread has seen the link drop, since that clears the flag
            // too; the call then returns NotConnected and skips the steps below.
            if (!_connected)
                return TerminalResultCode.NotConnected;

            // Clearing the flag first lets the loop exit after at most one more 100 ms sleep and
            // iteration. Join waits for that, so the notifications stop and the bridge is released
            // only once the poll thread no longer uses it.
            _connected = false;
            _pollThread?.Join();
            _bridge.StopCommNotification();
            _bridge.StopNotification();
            _bridge.Release();
            return TerminalResultCode.Success;
        }

        public ScreenData GetScreen()
        {
            var screen = new ScreenData();
            screen.Error = _bridge.GetScreenText(out string text);
            screen.RawText = text;
            screen.Size = _bridge.GetScreenSize();
            TerminalResultCode fieldsResult = _bridge.GetFields(text, out List<TerminalField> fields);
            screen.Fields = fields.ToArray();
            // The fields' result replaces the text's only when reading the text succeeded. For
            // example, text Success and fields failing gives the fields' code, while a text
            // failure keeps the text's code.
            if (TerminalResultCode.Success == screen.Error)
                screen.Error = fieldsResult;
            // The cursor query's own result code is not checked here.
            _bridge.GetCursor(out int row, out int column);
            screen.Cursor = new CursorPosition(row, column);
            return screen;
        }

        public Color GetColorAtPosition(int row, int column)
        {
            // The colors of the whole screen are fetched on every call, then the cell at row and
            // column is looked up in them.
            _bridge.GetScreenColorsInformation(out byte[] screenInformation);
            return _bridge.GetFieldColor(row, column, screenInformation);
        }

        public TerminalResultCode MoveCursor(int row, int column) => _bridge.MoveCursor(row, column);

        public TerminalResultCode SetField(TerminalField criteria, string text, out string actualText)
        {
            actualText = string.Empty;
            // After a successful set, the field is read back into actualText and the read's code
            // is returned. If the set fails, actualText stays empty and the set's code is
            // returned.
            TerminalResultCode result = _bridge.SetFieldText(criteria, text);
            return TerminalResultCode.Success == result ? _bridge.GetFieldText(criteria, out actualText) : result;
        }

        public TerminalResultCode WaitText(TerminalField criteria, string text, bool matchCase, int timeout)
        {
            throw new NotSupportedException();
        }

        public TerminalResultCode SendKeys(string keys) => _bridge.SendKeys(keys);

        public TerminalResultCode SendControlKey(ControlKey key)
        {
            if (!KeyMnemonics.TryGetValue(key, out string mnemonic))
                return TerminalResultCode.InvalidControlKey;

            return _bridge.SendKeys(mnemonic);
        }

        /// <summary>
        /// Screen readiness is taken to be the same as the keyboard being ready.
        /// </summary>
        public TerminalResultCode WaitScreenReady(int timeout) => WaitKbEnabled(timeout);

        /// <summary>
        /// Success once the bridge reports ready within the timeout, otherwise InternalTimeout.
        /// </summary>
        public TerminalResultCode WaitKbEnabled(int timeout) =>
            Utils.WaitUntilConditionOrTimeout(_bridge.IsReady, timeout) ? TerminalResultCode.Success : TerminalResultCode.InternalTimeout;

        /// <summary>
        /// Turns the library's host and communication notifications, and cursor moves, into events.
        /// </summary>
        private void Poll()
        {
            // Starting from row 0, column 0, the first successful cursor read at any other
            // position raises CursorChanged. A cursor first read at (0,0) raises nothing until it
            // moves.
            int lastRow = 0, lastColumn = 0;
            while (_connected)
            {
                Thread.Sleep(POLL_INTERVAL);
                // Only a successful query that reports an update with the link down ends polling;
                // a failed query is ignored and polling goes on.
                if (TerminalResultCode.Success == _bridge.QueryCommUpdate(out bool commUpdated, out bool commConnected) && commUpdated && !commConnected)
                {
                    _connected = false;
                    ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(ConnectionStatus.Disconnected, TerminalResultCode.Success));
                    return;
                }
                if (TerminalResultCode.Success == _bridge.QueryUpdate(out bool hostUpdated) && hostUpdated)
                    ScreenChanged?.Invoke(this, new ScreenChangedEventArgs(GetScreen()));
                if (TerminalResultCode.Success == _bridge.GetCursor(out int row, out int column) && (row != lastRow || column != lastColumn))
                {
                    lastRow = row;
                    lastColumn = column;
                    CursorChanged?.Invoke(this, new CursorChangedEventArgs(new CursorPosition(row, column)));
                }
            }
        }
    }
}
