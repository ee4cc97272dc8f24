/*
 * A snapshot of a terminal screen: its fields, cursor, size, result code and raw text.
 */
using System.Drawing;
using UiPath.Terminal.Enums;

namespace UiPath.Terminal.Data
{
    public class ScreenData
    {
        public TerminalField[] Fields { get; set; }
        public CursorPosition Cursor { get; set; }
        public ScreenSize Size { get; set; }
        public TerminalResultCode Error { get; set; }
        public string RawText { get; set; }
        
        /// <summary>
        /// Gives every member a non-null default: an empty field array, a cursor at 1,1, a 24 by 80
        /// size, Success and empty text. A freshly built instance can therefore be read without
        /// null checks.
        /// </summary>
        public ScreenData()
        {
            Fields = new TerminalField[0];
            Cursor = new CursorPosition();
            Size = new ScreenSize();
            Error = TerminalResultCode.Success;
            RawText = string.Empty;
        }
    }
}
