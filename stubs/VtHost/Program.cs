// A small terminal host replacement for tests and the example: listens on 127.0.0.1 at the port
// given as its argument, speaks telnet with VT/ANSI output, shows an order form (a title, two
// labelled fields drawn in their own colour and underline, a status line), echoes typed
// characters at the cursor, moves between fields on Tab, and on Enter shows a screen computed
// from what was typed; any key then returns to the form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VtHost
{
    /// <summary>
    /// Each accepted client gets its own Session on a background thread, so the listener keeps
    /// accepting while the process lives. A Session keeps the cursor position, the current field,
    /// the two typed values and whether the result screen is up. Write only buffers output, and
    /// Flush sends it once after each read. Bytes of a telnet command or escape sequence that has
    /// not fully arrived stay in the input list until a later read completes them.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("VtHost listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    internal class Session
    {
        private const decimal UnitPrice = 4.50m;
        // Row, column (1-based), length and SGR style of each input field.
        private static readonly (int Row, int Col, int Length, string Style)[] Fields = { (3, 12, 20, "36;4"), (4, 12, 5, "33;4") };

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly StringBuilder[] _values = { new StringBuilder(), new StringBuilder() };
        private int _field, _row, _col;
        private bool _result;

        public Session(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                // The host echoes and suppresses go-ahead, as a full-screen telnet host does.
                _stream.Write(new byte[] { 255, 251, 1, 255, 251, 3 }, 0, 6);
                ShowForm();
                Flush();
                var input = new List<byte>();
                var buffer = new byte[1024];
                int count;
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                        input.Add(buffer[i]);
                    HandleInput(input);
                    Flush();
                }
            }
            catch (Exception)
            {
            }
            _client.Close();
        }

        private void HandleInput(List<byte> input)
        {
            while (input.Count > 0)
            {
                int used = 1;
                byte b = input[0];
                if (b == 255)
                {
                    // Telnet commands: options take three bytes, subnegotiations run to IAC SE.
                    if (input.Count < 2) return;
                    used = input[1] >= 251 && input[1] <= 254 ? 3 : input[1] == 250 ? input.IndexOf(240) + 1 : 2;
                    if (used > input.Count || used == 0) return;
                }
                else if (b == 27)
                {
                    if (input.Count < 3) return;
                    int end = 2;
                    while (end < input.Count && (input[end] < 0x40 || input[end] > 0x7E)) end++;
                    if (end == input.Count) return;
                    used = end + 1;
                    if (input[1] == '[') Arrow((char)input[end]);
                }
                else if (_result)
                {
                    ShowForm();
                }
                else
                {
                    Key((char)b);
                }
                input.RemoveRange(0, Math.Min(used, input.Count));
            }
        }

        private void Key(char c)
        {
            var field = Fields[_field];
            var value = _values[_field];
            switch (c)
            {
                case '\r':
                    ShowResult();
                    break;
                case '\t':
                    _field = (_field + 1) % Fields.Length;
                    MoveTo(Fields[_field].Row, Fields[_field].Col + _values[_field].Length);
                    break;
                case '\b':
                case '\x7f':
                    if (_col > field.Col && _row == field.Row)
                    {
                        int at = _col - field.Col - 1;
                        if (at < value.Length) value.Remove(at, 1);
                        DrawField(_field);
                        MoveTo(_row, _col - 1);
                    }
                    break;
                default:
                    if (c < ' ' || c > '~' || _row != field.Row || _col < field.Col || _col >= field.Col + field.Length) break;
                    int pos = _col - field.Col;
                    while (value.Length < pos) value.Append(' ');
                    if (pos < value.Length) value[pos] = c; else value.Append(c);
                    Write($"\x1b[{field.Style}m{c}\x1b[0m");
                    _col++;
                    break;
            }
        }

        private void Arrow(char direction)
        {
            switch (direction)
            {
                case 'A': MoveTo(Math.Max(1, _row - 1), _col); break;
                case 'B': MoveTo(Math.Min(24, _row + 1), _col); break;
                case 'C': MoveTo(_row, Math.Min(80, _col + 1)); break;
                case 'D': MoveTo(_row, Math.Max(1, _col - 1)); break;
            }
            for (int i = 0; i < Fields.Length; i++)
                if (Fields[i].Row == _row) _field = i;
        }

        private void ShowForm()
        {
            _result = false;
            _field = 0;
            foreach (var value in _values) value.Clear();
            Write("\x1b[0m\x1b[2J\x1b[1;30H\x1b[1;33mORDER ENTRY\x1b[0m");
            Write("\x1b[3;2H\x1b[37mName:\x1b[0m\x1b[4;2H\x1b[37mQuantity:\x1b[0m");
            for (int i = 0; i < Fields.Length; i++) DrawField(i);
            Write("\x1b[24;1H\x1b[7mTAB=Next field  ENTER=Submit\x1b[0m");
            MoveTo(Fields[0].Row, Fields[0].Col);
        }

        private void ShowResult()
        {
            _result = true;
            string name = _values[0].ToString().Trim();
            int.TryParse(_values[1].ToString().Trim(), out int quantity);
            Write("\x1b[0m\x1b[2J\x1b[1;30H\x1b[1;32mORDER ACCEPTED\x1b[0m");
            Write($"\x1b[3;2HCustomer: {name}\x1b[4;2HQuantity: {quantity}");
            Write("\x1b[5;2HTotal: " + (quantity * UnitPrice).ToString("0.00", CultureInfo.InvariantCulture));
            Write("\x1b[24;1H\x1b[7mPress any key\x1b[0m");
            MoveTo(24, 15);
        }

        private void DrawField(int index)
        {
            var field = Fields[index];
            Write($"\x1b[{field.Row};{field.Col}H\x1b[{field.Style}m{_values[index].ToString().PadRight(field.Length)}\x1b[0m");
        }

        private void MoveTo(int row, int col)
        {
            _row = row;
            _col = col;
            Write($"\x1b[{row};{col}H");
        }

        private void Write(string text) => _output.Append(text);

        /// <summary>
        /// A screen goes out in one piece, as a host sends it.
        /// </summary>
        private void Flush()
        {
            var bytes = Encoding.ASCII.GetBytes(_output.ToString());
            _output.Clear();
            _stream.Write(bytes, 0, bytes.Length);
        }
    }
}
