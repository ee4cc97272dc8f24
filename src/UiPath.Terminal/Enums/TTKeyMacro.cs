/*
 * Holds the text tokens for terminal keys: brace-wrapped names for a common key set, VT, HP and
 * Wyse keys, and Shift, Ctrl and Alt function-key combinations, plus one-character strings for the
 * ASCII control codes Ctrl+A to Ctrl+Z. The brace tokens are const, so their text is copied into
 * each compiled caller and a change reaches a caller only after it is rebuilt. The control strings
 * are static readonly because Encoding.ASCII.GetString builds them when the type initializes,
 * which also keeps them out of switch labels and attribute arguments.
 */
using System;

namespace UiPath.Terminal.Enums
{
    /// <summary>
    /// Each token's exact spelling, spacing and letter case is its value, and several keys exist
    /// under more than one spelling. Always pick the member instead of retyping the text.
    /// </summary>
    public static class TTKeyMacro
    {
        // Common
        public const string TN_ALT_CODE_PAGE = "{Alternate Codepage}";
        /// <summary>
        /// TN_ATTN and TN_ATTENTION are two separate tokens, {ATTN} and {Attention}, and their
        /// strings are not interchangeable.
        /// </summary>
        public const string TN_ATTN = "{ATTN}";
        public const string TN_ATTENTION = "{Attention}";
        public const string TN_BACKSPACE = "{Backspace}";
        /// <summary>
        /// The back-tab key has two tokens: this one and TN_BACK_TAB_5250, whose text also names
        /// Field Backspace.
        /// </summary>
        public const string TN_BACK_TAB = "{Back Tab}";
        public const string TN_BACK_TAB_5250 = "{Field Backspace (Back Tab)}";
        public const string TN_CARAT_SYMBOL = "{Carat}";
        public const string TN_CENTS_SYMBOL = "{Cents Symbol}";
        public const string TN_CHAR_TEST = "{Character Test}";
        public const string TN_CLEAR = "{Clear}";
        public const string TN_CLEAR_PARTITION = "{Clear Partition}";
        public const string TN_CLEAR_TYPEAHEAD = "{Clear Typeahead}";
        public const string TN_CURSOR_SELECT = "{Cursor Select}";
        public const string TN_CURSOR_STYLE = "{Cursor Style}";
        public const string TN_DELETE_CHAR = "{Delete Char}";
        public const string TN_DEV_CANCEL = "{Device Cancel}";
        /// <summary>
        /// The arrow tokens in this set capitalize the direction word ({DOWN Arrow}). The VT_ arrow
        /// tokens use {Down arrow}, so the pairs differ only in letter case.
        /// </summary>
        public const string TN_DOWN_ARROW = "{DOWN Arrow}";
        public const string TN_DUPLICATE_KEY = "{Duplicate}";
        public const string TN_END_OF_FIELD = "{End of Field}";
        /// <summary>
        /// TN_ENTER ({Enter}) and TN_RETURN ({Return}) are separate tokens.
        /// </summary>
        public const string TN_ENTER = "{Enter}";
        public const string TN_ERASE_END_FIELD = "{Erase to End of Field}";
        public const string TN_ERASE_INPUT = "{Erase Input}";
        public const string TN_ERROR_OVERRIDE = "{Error Override}";
        /// <summary>
        /// Function keys F1 to F24 are all present but declared in text order (F1, F10 to F19, F2,
        /// F20 to F24, F3 to F9), not in numeric order.
        /// </summary>
        public const string TN_F1 = "{F1}";
        public const string TN_F10 = "{F10}";
        public const string TN_F11 = "{F11}";
        public const string TN_F12 = "{F12}";
        public const string TN_F13 = "{F13}";
        public const string TN_F14 = "{F14}";
        public const string TN_F15 = "{F15}";
        public const string TN_F16 = "{F16}";
        public const string TN_F17 = "{F17}";
        public const string TN_F18 = "{F18}";
        public const string TN_F19 = "{F19}";
        public const string TN_F2 = "{F2}";
        public const string TN_F20 = "{F20}";
        public const string TN_F21 = "{F21}";
        public const string TN_F22 = "{F22}";
        public const string TN_F23 = "{F23}";
        public const string TN_F24 = "{F24}";
        public const string TN_F3 = "{F3}";
        public const string TN_F4 = "{F4}";
        public const string TN_F5 = "{F5}";
        public const string TN_F6 = "{F6}";
        public const string TN_F7 = "{F7}";
        public const string TN_F8 = "{F8}";
        public const string TN_F9 = "{F9}";
        public const string TN_FIELD_MARK = "{Field Mark}";
        public const string TN_HOME = "{Home}";
        public const string TN_INSERT_MODE = "{Insert Mode Toggle}";
        public const string TN_LEFT_ARROW = "{LEFT Arrow}";
        public const string TN_LOG_KEY = "{Log Screen}";
        public const string TN_NEXT_WORD = "{Next Word}";
        public const string TN_NOT_SYMBOL = "{NOT symbol}";
        public const string TN_PA1 = "{PA1}";
        public const string TN_PA2 = "{PA2}";
        public const string TN_PA3 = "{PA3}";
        public const string TN_PAGE_DOWN = "{Page Down}";
        public const string TN_PAGE_UP = "{Page Up}";
        public const string TN_PREVIOUS_WORD = "{Previous Word}";
        public const string TN_PRINT_SCREEN = "{Print Screen}";
        public const string TN_RESET = "{Reset}";
        public const string TN_RETURN = "{Return}";
        public const string TN_RIGHT_ARROW = "{RIGHT Arrow}";
        public const string TN_ROLL_UP = "{Roll Up}";
        public const string TN_ROLL_DOWN = "{Roll Down}";
        public const string TN_SYS_REQUEST = "{System Request}";
        /// <summary>
        /// TN_TAB ({Tab}) and TN_TAB_5250 ({Field Advance (Tab)}) are separate tokens, like the
        /// back-tab pair.
        /// </summary>
        public const string TN_TAB = "{Tab}";
        public const string TN_TAB_5250 = "{Field Advance (Tab)}";
        public const string TN_TEST_REQUEST = "{Test Request}";
        public const string TN_TOGGLE_SOSI_DISPLAY = "{Toggle SOSI Display}";
        public const string TN_UP_ARROW = "{UP Arrow}";
        public const string TN_VERTICAL_BAR = "{Vertical Bar}";
        public const string TN_WORD_WRAP = "{Word Wrap Mode}";
        /// <summary>
        /// The double underscore in the field name becomes a single underscore inside the braces:
        /// {_CR} and {_SM}.
        /// </summary>
        public const string TN__CR = "{_CR}";
        public const string TN__SM = "{_SM}";

        /// <summary>
        /// The VT_ group starts here, with HP_SYSTEM placed among its members. Its key names
        /// overlap the common set, but the token text differs.
        /// </summary>
        public const string VT_ESCAPE = "{Escape}";
        public const string VT_BREAK = "{Break}";
        /// <summary>
        /// VT_F1 to VT_F4 pad the key name with a run of spaces before the PF label. The spaces are
        /// part of the value, so trimming or collapsing them gives a different token.
        /// </summary>
        public const string VT_F1 = "{Gold Key   (PF1)}";
        public const string VT_F2 = "{Page       (PF2)}";
        public const string VT_F3 = "{Del Word   (PF3)}";
        public const string VT_F4 = "{Del Char   (PF4)}";
        /// <summary>
        /// Carries an HP_ prefix even though it sits among the VT_ members.
        /// </summary>
        public const string HP_SYSTEM = "{System}";
        public const string VT_DOWN_ARROW = "{Down arrow}";
        public const string VT_UP_ARROW = "{Up arrow}";
        public const string VT_LEFT_ARROW = "{Left arrow}";
        public const string VT_HOLD_SCREEN = "{Hold Screen}";
        public const string VT_NEXT_SCREEN = "{Next Screen}";
        public const string VT_PREV_SCREEN = "{Prev Screen}";
        public const string VT_RIGHT_ARROW = "{Right arrow}";
        /// <summary>
        /// Shift, Ctrl and Alt each cover F1 to F12, written as {Shift F1}, {Ctrl F1} and {Alt F1}
        /// with a single space.
        /// </summary>
        public const string SHIFT_F1 = "{Shift F1}";
        public const string SHIFT_F10 = "{Shift F10}";
        public const string SHIFT_F11 = "{Shift F11}";
        public const string SHIFT_F12 = "{Shift F12}";
        public const string SHIFT_F2 = "{Shift F2}";
        public const string SHIFT_F3 = "{Shift F3}";
        public const string SHIFT_F4 = "{Shift F4}";
        public const string SHIFT_F5 = "{Shift F5}";
        public const string SHIFT_F6 = "{Shift F6}";
        public const string SHIFT_F7 = "{Shift F7}";
        public const string SHIFT_F8 = "{Shift F8}";
        public const string SHIFT_F9 = "{Shift F9}";
        public const string CTRL_F1 = "{Ctrl F1}";
        public const string CTRL_F10 = "{Ctrl F10}";
        public const string CTRL_F11 = "{Ctrl F11}";
        public const string CTRL_F12 = "{Ctrl F12}";
        public const string CTRL_F2 = "{Ctrl F2}";
        public const string CTRL_F3 = "{Ctrl F3}";
        public const string CTRL_F4 = "{Ctrl F4}";
        public const string CTRL_F5 = "{Ctrl F5}";
        public const string CTRL_F6 = "{Ctrl F6}";
        public const string CTRL_F7 = "{Ctrl F7}";
        public const string CTRL_F8 = "{Ctrl F8}";
        public const string CTRL_F9 = "{Ctrl F9}";
        public const string ALT_F1 = "{Alt F1}";
        public const string ALT_F10 = "{Alt F10}";
        public const string ALT_F11 = "{Alt F11}";
        public const string ALT_F12 = "{Alt F12}";
        public const string ALT_F2 = "{Alt F2}";
        public const string ALT_F3 = "{Alt F3}";
        public const string ALT_F4 = "{Alt F4}";
        public const string ALT_F5 = "{Alt F5}";
        public const string ALT_F6 = "{Alt F6}";
        public const string ALT_F7 = "{Alt F7}";
        public const string ALT_F8 = "{Alt F8}";
        public const string ALT_F9 = "{Alt F9}";

        // These are the ctrl-key sequences for the 7-bit
        // ASCII control characters. Program code should
        // use the symbol rather than the actual character value.
        public static readonly string CTRL_A = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x1 });
        /// <summary>
        /// CTRL_A through CTRL_Z map the letters, in order, to the bytes 0x01 to 0x1A. Each is a
        /// one-character string, because ASCII decoding keeps bytes below 0x80 unchanged.
        /// </summary>
        public static readonly string CTRL_B = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x2 });
        public static readonly string CTRL_C = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x3 });
        public static readonly string CTRL_D = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x4 });
        public static readonly string CTRL_E = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x5 });
        public static readonly string CTRL_F = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x6 });
        public static readonly string CTRL_G = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x7 });
        public static readonly string CTRL_H = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x8 });
        public static readonly string CTRL_I = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x9 });
        public static readonly string CTRL_J = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xa });
        public static readonly string CTRL_K = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xb });
        public static readonly string CTRL_L = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xc });
        public static readonly string CTRL_M = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xd });
        public static readonly string CTRL_N = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xe });
        public static readonly string CTRL_O = System.Text.Encoding.ASCII.GetString(new Byte[] { 0xf });
        public static readonly string CTRL_P = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x10 });
        public static readonly string CTRL_Q = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x11 });
        public static readonly string CTRL_R = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x12 });
        public static readonly string CTRL_S = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x13 });
        public static readonly string CTRL_T = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x14 });
        public static readonly string CTRL_U = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x15 });
        public static readonly string CTRL_V = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x16 });
        public static readonly string CTRL_W = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x17 });
        public static readonly string CTRL_X = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x18 });
        public static readonly string CTRL_Y = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x19 });
        /// <summary>
        /// CTRL_Z closes the set at 0x1A, and no other control codes are defined in this class.
        /// </summary>
        public static readonly string CTRL_Z = System.Text.Encoding.ASCII.GetString(new Byte[] { 0x1a });

        // Wyse extensions
        public const string WYSE_SHIFT_TAB = "{Shift Tab}";
        /// <summary>
        /// The Wyse tokens add Shift Tab, Shift Enter and Send.
        /// </summary>
        public const string WYSE_SHIFT_ENTER = "{Shift Enter}";
        public const string WYSE_SEND = "{Send}";
    }
}
