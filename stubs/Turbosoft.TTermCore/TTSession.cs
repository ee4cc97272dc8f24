// Part of the TTermCore stand-in: one terminal session. Comms "telnet" (TCP with option
// negotiation) and "ssh" (a shell through SSH.NET) feed the VT/ANSI screen buffer; emulations
// "vt", "ansi" and "scoansi" are kept. The other emulation modules (ibm3270, ibm5250, hp, wyse,
// t653x) and comms "hpvt" are not rebuilt and answer Notimp. Events are raised from the reader
// thread, which starts when CommConnect returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Renci.SshNet;

namespace Turbosoft.TTermCore
{
    public class TTSession : IDisposable
    {
        const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;

        static readonly Dictionary<string, string> KeyMacros = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Return"] = "\r", ["Enter"] = "\r", ["Tab"] = "\t", ["Back Tab"] = "\x1b[Z", ["Backspace"] = "\b", ["Escape"] = "\x1b",
            ["Up arrow"] = "\x1b[A", ["Down arrow"] = "\x1b[B", ["Right arrow"] = "\x1b[C", ["Left arrow"] = "\x1b[D",
            ["Home"] = "\x1b[1~", ["Insert Mode Toggle"] = "\x1b[2~", ["Delete Char"] = "\x1b[3~",
            ["Page Up"] = "\x1b[5~", ["Prev Screen"] = "\x1b[5~", ["Page Down"] = "\x1b[6~", ["Next Screen"] = "\x1b[6~",
            ["Gold Key   (PF1)"] = "\x1bOP", ["Page       (PF2)"] = "\x1bOQ", ["Del Word   (PF3)"] = "\x1bOR", ["Del Char   (PF4)"] = "\x1bOS",
            ["F1"] = "\x1bOP", ["F2"] = "\x1bOQ", ["F3"] = "\x1bOR", ["F4"] = "\x1bOS", ["F5"] = "\x1b[15~", ["F6"] = "\x1b[17~",
            ["F7"] = "\x1b[18~", ["F8"] = "\x1b[19~", ["F9"] = "\x1b[20~", ["F10"] = "\x1b[21~", ["F11"] = "\x1b[23~", ["F12"] = "\x1b[24~",
        };

        readonly Dictionary<string, object> _props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        string _comms, _emulation;
        Screen _screen;
        CommConnectState _state = CommConnectState.Disconnected;
        TcpClient _tcp;
        SshClient _ssh;
        Stream _stream;

        public string Host { get; set; }
        public string Port { get; set; }

        public event EventHandler<ConnectStateEventArgs> ConnectStateEvent;
        public event EventHandler<HostScreenUpdateEventArgs> HostScreenUpdateEvent;
        public event EventHandler<CursorMovedEventArgs> CursorMovedEvent;
        public event EventHandler<ErrorEventArgs> ErrorEvent;
        public event EventHandler<ImageSizeChangedEventArgs> ImageSizeChangedEvent;

        public TTResult SetCommsModule(string name)
        {
            if (name != "telnet" && name != "ssh") return TTResult.Notimp;
            _comms = name;
            return TTResult.Ok;
        }

        public TTResult SetEmModule(string name)
        {
            if (name != "vt" && name != "ansi" && name != "scoansi") return TTResult.Notimp;
            _emulation = name;
            return TTResult.Ok;
        }

        public TTResult PropSetValue(string name, object value)
        {
            _props[name] = value;
            return TTResult.Ok;
        }

        public TTResult SessionStart()
        {
            if (_comms == null || _emulation == null) return TTResult.Error;
            bool wide = _props.TryGetValue("ScreenSize.Mode", out var mode) && Convert.ToInt32(mode) == 5;
            _screen = wide ? new Screen(48, 132) : new Screen(24, 80);
            return TTResult.Ok;
        }

        public TTResult CommConnect()
        {
            if (_screen == null) return TTResult.Error;
            try
            {
                int port = int.Parse(Port);
                if (_comms == "telnet")
                {
                    _tcp = new TcpClient();
                    _tcp.Connect(Host, port);
                    _stream = _tcp.GetStream();
                }
                else
                {
                    _ssh = new SshClient(Host, port, _props.TryGetValue("Comms.Username", out var user) ? (string)user : "",
                                         _props.TryGetValue("Comms.Password", out var password) ? (string)password : "");
                    _ssh.Connect();
                    _stream = _ssh.CreateShellStream("vt100", (uint)_screen.Cols, (uint)_screen.Rows, 0, 0, 4096);
                }
            }
            catch (Exception)
            {
                CloseComms();
                return TTResult.Error;
            }
            _state = CommConnectState.Connected;
            new Thread(ReadLoop) { IsBackground = true }.Start();
            return TTResult.Ok;
        }

        public TTResult CommDisconnect()
        {
            CloseComms();
            return TTResult.Ok;
        }

        public TTResult SessionShutdown() => CommDisconnect();

        public void Dispose() => CloseComms();

        public CommConnectState GetConnectState() => _state;

        public TTResult DispGetImageInfo(out ScreenImageInfo info)
        {
            info = new ScreenImageInfo { width = _screen?.Cols ?? 0, height = _screen?.Rows ?? 0 };
            return _screen == null ? TTResult.Error : TTResult.Ok;
        }

        public TTResult DispReadText(int row, int col, int length, out char[] text) => Read(row, col, length, _screen?.Text, out text);

        public TTResult DispReadColors(int row, int col, int length, out Color[] fg, out Color[] bg)
        {
            Read(row, col, length, _screen?.Bg, out bg);
            return Read(row, col, length, _screen?.Fg, out fg);
        }

        public TTResult DispReadAttrs(int row, int col, int length, out uint[] attrs) => Read(row, col, length, _screen?.Attrs, out attrs);

        public TTResult DispGetCursorPos(out ScreenPosition position)
        {
            position = new ScreenPosition { row = _screen?.Row ?? 0, col = _screen?.Col ?? 0 };
            return TTResult.Ok;
        }

        /// <summary>
        /// A VT host owns the cursor, so the move is sent to it as arrow keys; the call returns once
        /// the host has moved it there, or after a second places it locally.
        /// </summary>
        public TTResult DispSetCursorPos(int row, int col)
        {
            if (_screen == null || row < 0 || col < 0 || row >= _screen.Rows || col >= _screen.Cols) return TTResult.InvalidParameter;
            var keys = new StringBuilder();
            lock (_screen)
            {
                keys.Insert(0, row > _screen.Row ? "\x1b[B" : "\x1b[A", Math.Abs(row - _screen.Row));
                keys.Insert(0, col > _screen.Col ? "\x1b[C" : "\x1b[D", Math.Abs(col - _screen.Col));
            }
            TTResult result = Send(keys.ToString());
            if (result == TTResult.Ok && !SpinWait.SpinUntil(() => _screen.Row == row && _screen.Col == col, 1000))
                lock (_screen)
                {
                    _screen.Row = row;
                    _screen.Col = col;
                }
            return result;
        }

        public TTResult EmGetFieldAt(int row, int col, out EmFieldInfo field)
        {
            field = default;
            return TTResult.Notimp;
        }

        public TTResult EmWriteText(int row, int col, string text) => TTResult.Notimp;

        public TTResult EmGetKeyboardState(ref KeyboardState state)
        {
            state = _state == CommConnectState.Connected ? KeyboardState.Unlocked : KeyboardState.Locked;
            return TTResult.Ok;
        }

        public TTResult GetLineData(int row, ref LineData line)
        {
            Read(row, 0, _screen?.Cols ?? 0, _screen?.Text, out char[] chars);
            line = new LineData { chars = chars ?? new char[0] };
            return TTResult.Ok;
        }

        /// <summary>
        /// Text in braces names a key, sent as its VT sequence; all other text goes out as typed.
        /// </summary>
        public TTResult InsertKeyMacro(string macro, MacroParserOptions options)
        {
            var output = new StringBuilder();
            for (int i = 0; i < macro.Length; i++)
            {
                int end = macro[i] == '{' ? macro.IndexOf('}', i) : -1;
                if (end < 0) { output.Append(macro[i]); continue; }
                if (!KeyMacros.TryGetValue(macro.Substring(i + 1, end - i - 1), out string keys)) return TTResult.InvalidParameter;
                output.Append(keys);
                i = end;
            }
            return Send(output.ToString());
        }

        public TTResult InsertKeyMacroAsync(string macro, MacroParserOptions options) => InsertKeyMacro(macro, options);

        public void DoEvents()
        {
        }

        TTResult Read<T>(int row, int col, int length, T[] source, out T[] result)
        {
            result = new T[0];
            if (source == null) return TTResult.Error;
            int start = row * _screen.Cols + col;
            if (length <= 0 || start < 0 || start + length > source.Length) return TTResult.InvalidLength;
            lock (_screen)
            {
                result = new T[length];
                Array.Copy(source, start, result, 0, length);
            }
            return TTResult.Ok;
        }

        TTResult Send(string keys)
        {
            if (_state != CommConnectState.Connected) return TTResult.NotConnected;
            var bytes = new List<byte>();
            foreach (byte b in Encoding.UTF8.GetBytes(keys))
            {
                bytes.Add(b);
                if (b == IAC && _tcp != null) bytes.Add(IAC);
            }
            try
            {
                lock (_stream)
                {
                    _stream.Write(bytes.ToArray(), 0, bytes.Count);
                    _stream.Flush();
                }
                return TTResult.Ok;
            }
            catch (Exception)
            {
                return TTResult.Error;
            }
        }

        void ReadLoop()
        {
            var buffer = new byte[4096];
            int telnetState = 0;
            // As with notifications posted to a message loop, the first ones wait (a little) for
            // the caller, which subscribes once CommConnect has returned.
            SpinWait.SpinUntil(() => ConnectStateEvent != null && ImageSizeChangedEvent != null, 2000);
            ConnectStateEvent?.Invoke(this, new ConnectStateEventArgs { state = CommConnectState.Connected });
            ImageSizeChangedEvent?.Invoke(this, new ImageSizeChangedEventArgs { width = _screen.Cols, height = _screen.Rows });
            try
            {
                int count;
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var data = new List<byte>();
                    for (int i = 0; i < count; i++)
                    {
                        byte b = buffer[i];
                        if (_tcp == null) { data.Add(b); continue; }
                        switch (telnetState)
                        {
                            case 0: if (b == IAC) telnetState = 1; else data.Add(b); break;
                            case 1:
                                telnetState = b == DO || b == DONT || b == WILL || b == WONT ? b : b == SB ? 2 : 0;
                                if (b == IAC) data.Add(b);
                                break;
                            case 2: if (b == IAC) telnetState = 3; break;
                            case 3: telnetState = b == SE ? 0 : 2; break;
                            default:
                                // Echo and suppress-go-ahead are accepted from the host; every other option is refused.
                                if (telnetState == WILL) Reply(b == 1 || b == 3 ? DO : DONT, b);
                                else if (telnetState == DO) Reply(WONT, b);
                                telnetState = 0;
                                break;
                        }
                    }
                    var chars = new char[_decoder.GetCharCount(data.ToArray(), 0, data.Count)];
                    _decoder.GetChars(data.ToArray(), 0, data.Count, chars, 0);
                    int row, col;
                    lock (_screen)
                    {
                        row = _screen.Row;
                        col = _screen.Col;
                        _screen.Feed(new string(chars));
                    }
                    HostScreenUpdateEvent?.Invoke(this, new HostScreenUpdateEventArgs());
                    if (row != _screen.Row || col != _screen.Col)
                        CursorMovedEvent?.Invoke(this, new CursorMovedEventArgs { row = _screen.Row, col = _screen.Col });
                }
            }
            catch (Exception e)
            {
                if (_state == CommConnectState.Connected)
                    ErrorEvent?.Invoke(this, new ErrorEventArgs { errorNumber = 10054, errorMessage = e.Message });
            }
            if (_state == CommConnectState.Connected)
            {
                CloseComms();
                ConnectStateEvent?.Invoke(this, new ConnectStateEventArgs { state = CommConnectState.Disconnected });
            }
        }

        void Reply(byte verb, byte option)
        {
            lock (_stream)
                _stream.Write(new[] { IAC, verb, option }, 0, 3);
        }

        void CloseComms()
        {
            _state = CommConnectState.Disconnected;
            _stream?.Dispose();
            _tcp?.Close();
            _ssh?.Dispose();
        }
    }
}
