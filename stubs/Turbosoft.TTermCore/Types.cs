// Plain stand-in for the Turbosoft TTermCore emulation engine: only the types and members that
// UiPathTerminalTT and the terminal view use. See TTSession.cs for what it emulates.
using System;

namespace Turbosoft.TTermCore
{
    public enum TTResult { Ok = 0, OkWarning, Error, Notimp, InvalidLength, InvalidParameter, NotConnected }

    public enum CommConnectState { Disconnected, Connecting, Connected, Disconnecting }

    public enum KeyboardState { Locked, Unlocked }

    [Flags]
    public enum MacroParserOptions { None = 0, EnableBackquoteEmbeds = 1, KeyMacrosOnly = 2, AllowZeroDelay = 4 }

    public enum Color { Black, Blue, Green, Cyan, Red, Magenta, Yellow, LightGrey, Grey, BrightBlue, BrightGreen, BrightCyan, BrightPurple, BrightMagenta, BrightYellow, White }

    public class ScreenPosition
    {
        public int row;
        public int col;
    }

    public struct ScreenImageInfo
    {
        public int width;
        public int height;
    }

    public struct EmFieldInfo
    {
        public int row;
        public int col;
        public uint fldAttr;
    }

    public class LineData
    {
        public char[] chars;
    }

    public class ConnectStateEventArgs : EventArgs
    {
        public CommConnectState state;
    }

    public class HostScreenUpdateEventArgs : EventArgs
    {
    }

    public class CursorMovedEventArgs : EventArgs
    {
        public int row;
        public int col;
    }

    public class ErrorEventArgs : EventArgs
    {
        public uint errorNumber;
        public string errorMessage;
        public string extraInformation;
    }

    public class ImageSizeChangedEventArgs : EventArgs
    {
        public int width;
        public int height;
    }

    public class TTermMgr : IDisposable
    {
        public TTermMgr(string configPath, string profilePath)
        {
        }

        public TTSession CreateSession() => new TTSession();

        public void Dispose()
        {
        }
    }
}
