// Part of the TTermCore stand-in: the screen buffer of the VT/ANSI emulation, fed with the
// host's text. Attribute bits are the ones UiPathTerminalTT reads: 1 blink, 2 underline,
// 16 reverse, 128 hidden.
using System;
using System.Collections.Generic;
using System.Text;

namespace Turbosoft.TTermCore
{
    internal class Screen
    {
        const uint BLINK = 1, UNDERLINE = 2, REVERSE = 16, HIDDEN = 128;
        static readonly Color[] Normal = { Color.Black, Color.Red, Color.Green, Color.Yellow, Color.Blue, Color.Magenta, Color.Cyan, Color.LightGrey };
        static readonly Color[] Bright = { Color.Grey, Color.Red, Color.BrightGreen, Color.BrightYellow, Color.BrightBlue, Color.BrightMagenta, Color.BrightCyan, Color.White };
        const Color DefaultFg = Color.Green, DefaultBg = Color.Black;

        public readonly int Rows, Cols;
        public readonly char[] Text;
        public readonly Color[] Fg, Bg;
        public readonly uint[] Attrs;
        public int Row, Col;

        Color _fg = DefaultFg, _bg = DefaultBg;
        uint _attr;
        bool _bold, _wrapPending;
        int _savedRow, _savedCol;
        int _state; // 0 text, 1 after ESC, 2 CSI, 3 OSC, 4 charset designation
        readonly StringBuilder _params = new StringBuilder();

        public Screen(int rows, int cols)
        {
            Rows = rows;
            Cols = cols;
            Text = new char[rows * cols];
            Fg = new Color[rows * cols];
            Bg = new Color[rows * cols];
            Attrs = new uint[rows * cols];
            Erase(0, rows * cols);
        }

        public void Feed(string data)
        {
            foreach (char c in data)
            {
                switch (_state)
                {
                    case 0: Plain(c); break;
                    case 1: Escape(c); break;
                    case 2:
                        if (c >= 0x40 && c <= 0x7E) { _state = 0; Csi(c, _params.ToString()); }
                        else _params.Append(c);
                        break;
                    case 3: if (c == '\a' || c == '\\') _state = 0; break;
                    case 4: _state = 0; break;
                }
            }
        }

        void Plain(char c)
        {
            switch (c)
            {
                case '\x1b': _state = 1; break;
                case '\r': Col = 0; _wrapPending = false; break;
                case '\n': case '\v': case '\f': LineFeed(); break;
                case '\b': if (Col > 0) Col--; _wrapPending = false; break;
                case '\t': Col = Math.Min(Cols - 1, (Col / 8 + 1) * 8); break;
                default:
                    if (c < ' ' || c == '\x7f') break;
                    if (_wrapPending) { Col = 0; LineFeed(); }
                    int pos = Row * Cols + Col;
                    Text[pos] = c;
                    Fg[pos] = _bold && Array.IndexOf(Normal, _fg) >= 0 ? Bright[Array.IndexOf(Normal, _fg)] : _fg;
                    Bg[pos] = _bg;
                    Attrs[pos] = _attr;
                    if (Col == Cols - 1) _wrapPending = true; else Col++;
                    break;
            }
        }

        void Escape(char c)
        {
            _state = 0;
            switch (c)
            {
                case '[': _state = 2; _params.Clear(); break;
                case ']': _state = 3; break;
                case '(': case ')': _state = 4; break;
                case '7': _savedRow = Row; _savedCol = Col; break;
                case '8': Row = _savedRow; Col = _savedCol; break;
                case 'D': LineFeed(); break;
                case 'E': Col = 0; LineFeed(); break;
                case 'M': if (Row > 0) Row--; break;
                case 'c': Erase(0, Rows * Cols); Row = Col = 0; Sgr(new[] { 0 }); break;
            }
        }

        void Csi(char final, string text)
        {
            var args = new List<int>();
            foreach (var part in text.TrimStart('?', '>').Split(';'))
                args.Add(int.TryParse(part, out int v) ? v : 0);
            int Arg(int i, int def) => i < args.Count && args[i] > 0 ? args[i] : def;
            _wrapPending = false;
            switch (final)
            {
                case 'A': Row = Math.Max(0, Row - Arg(0, 1)); break;
                case 'B': Row = Math.Min(Rows - 1, Row + Arg(0, 1)); break;
                case 'C': Col = Math.Min(Cols - 1, Col + Arg(0, 1)); break;
                case 'D': Col = Math.Max(0, Col - Arg(0, 1)); break;
                case 'G': Col = Math.Min(Cols - 1, Arg(0, 1) - 1); break;
                case 'd': Row = Math.Min(Rows - 1, Arg(0, 1) - 1); break;
                case 'H': case 'f': Row = Math.Min(Rows - 1, Arg(0, 1) - 1); Col = Math.Min(Cols - 1, Arg(1, 1) - 1); break;
                case 'J':
                    int cur = Row * Cols + Col;
                    switch (args[0]) { case 0: Erase(cur, Rows * Cols); break; case 1: Erase(0, cur + 1); break; default: Erase(0, Rows * Cols); break; }
                    break;
                case 'K':
                    int start = Row * Cols;
                    switch (args[0]) { case 0: Erase(start + Col, start + Cols); break; case 1: Erase(start, start + Col + 1); break; default: Erase(start, start + Cols); break; }
                    break;
                case 'm': Sgr(args); break;
            }
        }

        void Sgr(IList<int> args)
        {
            foreach (int a in args)
            {
                if (a == 0) { _fg = DefaultFg; _bg = DefaultBg; _attr = 0; _bold = false; }
                else if (a == 1) _bold = true;
                else if (a == 4) _attr |= UNDERLINE;
                else if (a == 5) _attr |= BLINK;
                else if (a == 7) _attr |= REVERSE;
                else if (a == 8) _attr |= HIDDEN;
                else if (a == 22) _bold = false;
                else if (a == 24) _attr &= ~UNDERLINE;
                else if (a == 25) _attr &= ~BLINK;
                else if (a == 27) _attr &= ~REVERSE;
                else if (a == 28) _attr &= ~HIDDEN;
                else if (a >= 30 && a <= 37) _fg = Normal[a - 30];
                else if (a == 39) _fg = DefaultFg;
                else if (a >= 40 && a <= 47) _bg = Normal[a - 40];
                else if (a == 49) _bg = DefaultBg;
                else if (a >= 90 && a <= 97) _fg = Bright[a - 90];
                else if (a >= 100 && a <= 107) _bg = Bright[a - 100];
            }
        }

        void LineFeed()
        {
            _wrapPending = false;
            if (Row < Rows - 1) { Row++; return; }
            Array.Copy(Text, Cols, Text, 0, (Rows - 1) * Cols);
            Array.Copy(Fg, Cols, Fg, 0, (Rows - 1) * Cols);
            Array.Copy(Bg, Cols, Bg, 0, (Rows - 1) * Cols);
            Array.Copy(Attrs, Cols, Attrs, 0, (Rows - 1) * Cols);
            Erase((Rows - 1) * Cols, Rows * Cols);
        }

        void Erase(int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                Text[i] = ' ';
                Fg[i] = DefaultFg;
                Bg[i] = _bg;
                Attrs[i] = 0;
            }
        }
    }
}
