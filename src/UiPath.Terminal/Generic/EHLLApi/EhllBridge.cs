/*
 * Loads a native EHLLAPI library at run time and uses it to drive a terminal session: attaching,
 * reading screen text and colors, listing fields, writing fields, sending keys, moving the cursor,
 * and polling for host and connection events. Initialize puts the DLL's folder on the DLL search
 * path, loads the DLL, resolves the named export into a delegate and builds an EhllapiWrapper
 * around it. Each public method that calls the wrapper does so inside StaThread.Invoke, so the
 * native library is driven from one STA thread. Attach connects to a session and caches its screen
 * size, and later field and text operations read that cache. The bridge starts and stops the STA
 * thread only when it created that thread, and Release also runs when Initialize fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using System.Drawing;
using System.Text;

namespace UiPath.Terminal.Generic.EHLLApi
{
    /// <summary>
    /// Provides bridge methods for communicating with EHLLAPI
    /// </summary>
    public class EhllBridge
    {
        /// <summary>
        /// Changes the process-wide DLL search directory; Initialize points it at the EHLL DLL's
        /// folder only for the LoadLibrary call and then restores the previous setting.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Copies the current DLL directory into the buffer and returns its length; Initialize uses
        /// it only to save the setting before changing it.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetDllDirectory(int nBufferLength, StringBuilder lpPathName);

        /// <summary>
        /// Returns a module handle, or IntPtr.Zero on failure; SetLastError lets Initialize log
        /// Marshal.GetLastWin32Error right after a failed load.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary([In] string library);

        /// <summary>
        /// No CharSet is given, so the name is marshalled as ANSI; Initialize uses this to find the
        /// entry point whose name the caller supplies.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Called by Release on the handle from LoadLibrary; the handle is zeroed afterwards.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr FreeLibrary(IntPtr hModule);


        /// <summary>
        /// Built only when Initialize succeeds and reset to null in Release. Attach and Detach
        /// check it for null, but most other methods call it directly, so a null wrapper there
        /// surfaces as an exception that the method's catch turns into its error code.
        /// </summary>
        private EhllapiWrapper _ehllWrapper = null;

        /// <summary>
        /// Every EHLLAPI call made by the public methods is passed to this thread through Invoke,
        /// which returns the lambda's result as an object that the caller casts back.
        /// </summary>
        private StaThread StaWorkingThread;

        /// <summary>
        /// True only when the first constructor created the thread. In that case this class starts
        /// the thread in Initialize and shuts it down in Release; a thread passed in by the caller
        /// is never started or stopped here.
        /// </summary>
        private bool InternalStaWorkingThread = false;

        /// <summary>
        /// Handle of the loaded EHLL DLL; it stays IntPtr.Zero when loading fails and is set back
        /// to it after Release.
        /// </summary>
        private IntPtr _ehllLibrary = IntPtr.Zero;
        /// <summary>
        /// Export name passed to GetProcAddress and reused in the related log messages.
        /// </summary>
        private string _ehllFunctionName = string.Empty;
        /// <summary>
        /// Chooses which byte offsets of the session status buffer hold rows, columns and terminal
        /// type, and is also passed on to the wrapper.
        /// </summary>
        private bool EnhancedMode = true;
        /// <summary>
        /// Returned when a field's color cannot be read, for example with no screen information or
        /// a position outside it, and by GetFieldColor when dispatch throws.
        /// </summary>
        private static readonly Color DEFAULT_COLOR = Color.LightGreen;

        /// <summary>
        /// Cached screen dimensions, refreshed by QueryScreenResolution during Attach and
        /// GetScreenText. GetFields, GetFieldText and the wraparound split in InternalGetFields
        /// read this cache without asking the host again.
        /// </summary>
        private ScreenSize _screenSize = new ScreenSize();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="enhancedMode"></param>
        public EhllBridge(bool enhancedMode = true)
        {
            // The thread is created here but not started; Initialize starts it because
            // InternalStaWorkingThread is set.
            StaWorkingThread = StaThread.Create();
            InternalStaWorkingThread = true;
            EnhancedMode = enhancedMode;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="staThread"></param>
        /// <param name="enhancedMode"></param>
        public EhllBridge(StaThread staThread, bool enhancedMode = true)
        {
            // The caller's thread must already be running before Initialize, because this bridge
            // never starts it and Release leaves it alone.
            StaWorkingThread = staThread;
            InternalStaWorkingThread = false;
            EnhancedMode = enhancedMode;
        }

        /// <summary>
        /// Initializes EHLL interface
        /// </summary>
        /// <param name="ehllDll"></param>
        /// <param name="ehllFunctionName"></param>
        /// <param name="ehllEncoding"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode Initialize(string ehllDll, string ehllFunctionName, string ehllEncoding = null)
        {
            Log.Instance.Trace("EhllBridge.Initialize({0}, {1})", ehllDll, ehllFunctionName);
            _ehllFunctionName = ehllFunctionName;

            TerminalResultCode res = TerminalResultCode.EhllError;

            try
            {

                // Started before the first Invoke, so the DLL is loaded on the same thread that
                // later makes every EHLLAPI call.
                if (InternalStaWorkingThread)
                {
                    Log.Instance.Trace("EhllBridge.Initialize - starting STA thread");
                    StaWorkingThread.Start();
                }

                // The previous DLL directory is captured on the calling thread before dispatch;
                // both the 1024-character buffer and the returned length are used inside the
                // lambda to restore it.
                StringBuilder oldDllFolder = new StringBuilder(1024);
                int oldDllFolderLength = GetDllDirectory(1024, oldDllFolder);
                string dllPath = Path.GetDirectoryName(ehllDll);
                
                    
                // Loading, symbol lookup and wrapper creation all run inside one Invoke that
                // returns a TerminalResultCode as an object; every early return inside leaves
                // _ehllWrapper null.
                res = (TerminalResultCode)StaWorkingThread.Invoke(()
                     =>
                {

                    Log.Instance.Trace("EhllBridge.Initialize - loading ehll dll");
                    // Set before LoadLibrary so the loader also searches dllPath; the old setting
                    // is restored right after, whether or not the load worked.
                    SetDllDirectory(dllPath);

                    _ehllLibrary = LoadLibrary(ehllDll);

                    // Logged here, before the directory is restored, because SetDllDirectory is
                    // also declared with SetLastError and calling it would replace the saved error
                    // value.
                    if (IntPtr.Zero == _ehllLibrary)
                    {
                        Log.Instance.Trace("GetLastWin32Error = '{0}'", Marshal.GetLastWin32Error().ToString());
                    }

                    // A zero result means no directory was set, so null restores the default
                    // search order.
                    if (oldDllFolderLength > 0)
                    {
                        // restore old dll dir
                        SetDllDirectory(oldDllFolder.ToString());
                    }
                    else SetDllDirectory(null);

                    // A failed load is reported only after the search directory has been restored,
                    // so no exit path leaves the DLL folder set.
                    if (IntPtr.Zero == _ehllLibrary)
                    {
                        Log.Instance.Trace("Error loading library '{0}'", ehllDll);
                        return TerminalResultCode.EhllDllNotFound;
                    }

                    // From here each failure returns its own code: EhllDllNotFound when the DLL
                    // did not load, EhllDllInvalid when the export is missing, and
                    // EhllDllInvalidApi when no delegate could be made.
                    IntPtr hllapiAddress = GetProcAddress(_ehllLibrary, _ehllFunctionName);

                    if (IntPtr.Zero == hllapiAddress)
                    {
                        Log.Instance.Trace("Function '{0}' not found", _ehllFunctionName);
                        return TerminalResultCode.EhllDllInvalid;
                    }

                    // Turns the raw export address into a callable HllapiDelegate, which the
                    // wrapper uses for every EHLLAPI function.
                    HllapiDelegate hllApi = (HllapiDelegate)Marshal.GetDelegateForFunctionPointer(hllapiAddress, typeof(HllapiDelegate));

                    if (hllApi == null)
                    {
                        Log.Instance.Trace("Invalid dll function '{0}'", _ehllFunctionName);
                        return TerminalResultCode.EhllDllInvalidApi;
                    }

                    // The encoding string, which may be null, and EnhancedMode are passed to the
                    // wrapper unchanged.
                    _ehllWrapper = new EhllapiWrapper(hllApi, ehllEncoding, EnhancedMode);

                    return TerminalResultCode.Success;
                });
                
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBrdge.Initialize error: {0}", ex.ToString());
                res = TerminalResultCode.EhllError;
            }

            Log.Instance.Trace("EhllBridge.Initialize - exit {0}", res);

            // Any result other than Success, including an exception before or during Invoke,
            // triggers Release. Release frees a partly loaded library and stops a thread this
            // bridge owns.
            if (TerminalResultCode.Success != res)
            {
                Release();
            }

            return res;
        }

        /// <summary>
        /// release EHLL allocated resources
        /// </summary>
        public void Release()
        {
            Log.Instance.Trace("EhllBridge.Release");

            // Detach runs first, while the STA thread is still up, because it dispatches
            // Disconnect onto that thread; with no wrapper it just reports NotConnected.
            Detach();

            try
            {
                // Only a thread this bridge created is shut down; an exception from Shutdown is
                // logged and cleanup continues.
                if (InternalStaWorkingThread)
                {
                    Log.Instance.Trace("EhllBridge.Release releasing sta thread");
                    StaWorkingThread.Shutdown();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.Release exception: {0}", ex.ToString());
            }

            // The wrapper holds a delegate into the library, so the wrapper is dropped before the
            // library is freed.
            _ehllWrapper = null;

            Log.Instance.Trace("EhllBridge.Release releasing ehll library");
            // Runs on the calling thread rather than through Invoke, and also runs when
            // _ehllLibrary is still IntPtr.Zero after a failed load.
            FreeLibrary(_ehllLibrary);
            _ehllLibrary = IntPtr.Zero;
        }

        /// <summary>
        /// attach EHLL to an already running terminal session
        /// </summary>
        /// <param name="sessionName">-</param>
        /// <returns>operation result</returns>
        public TerminalResultCode Attach(string sessionName)
        {
            Log.Instance.Trace("EhllBridge.Attach({0})", sessionName);

            try
            {
                // Connect runs on the STA thread. A missing wrapper or any code other than the
                // three accepted ones gives Error, and a dispatch exception gives EhllErrAttach.
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {

                        if (_ehllWrapper != null)
                        {
                            ReturnCode code = (ReturnCode)_ehllWrapper.Connect(sessionName);
                            LogHelper.CheckError(code, "EhllBridge.Attach error");

                            // Inhibited and Busy are accepted along with Success, so a session
                            // that is locked or busy at attach time still counts as attached.
                            if (ReturnCode.Success.Equals(code) || ReturnCode.Inhibited.Equals(code) || ReturnCode.Busy.Equals(code))
                            {
                                // Reading the screen size is best effort: if it throws, the
                                // exception is logged, _screenSize keeps its previous values and
                                // Attach still returns Success.
                                try
                                {
                                    QueryScreenResolution();
                                }
                                catch (Exception ex)
                                {
                                    Log.Instance.Error("EhllBridge.Attach: get screen size exception: {0}", ex.ToString());
                                }

                                return TerminalResultCode.Success;
                            }
                        }

                        return TerminalResultCode.Error;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.Attach dispatch exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrAttach;
            }
        }

        /// <summary>
        /// Reads the session status buffer and copies two of its bytes into _screenSize. It is
        /// called only from inside an Invoke, so it runs on the STA thread.
        /// </summary>
        private void QueryScreenResolution()
        {
            Log.Instance.Trace("EhllBridge.QueryScreenResolution");

            ReturnCode code;

            byte[] phdStatusBuf = null;
            code = (ReturnCode)_ehllWrapper.QuerySessionStatus(out phdStatusBuf);
            LogHelper.CheckError(code, "EhllBridge.GetScreenSize error");

            // When the query fails or returns a null buffer, the cached size is left unchanged and
            // later reads keep the last known dimensions.
            if (ReturnCode.Success.Equals(code) && phdStatusBuf != null)
            {
                // The two modes use different offsets: enhanced mode reads rows from index 14 and
                // columns from index 16, the other mode from 11 and 13. Each value is a single
                // byte, so it ranges from 0 to 255.
                _screenSize.Rows = phdStatusBuf[EnhancedMode ? 14 : 11];
                _screenSize.Columns = phdStatusBuf[EnhancedMode ? 16 : 13];
            }

            Log.Instance.Trace("EhllBridge.QueryScreenResolution Exit " +
                "rows{0} " +
                "cols: {1}", 
                _screenSize.Rows,
                _screenSize.Columns
                );
        }

        /// <summary>
        /// detach EHLL from an already running terminal session
        /// </summary>
        /// <returns>operation result</returns>
        public TerminalResultCode Detach()
        {
            Log.Instance.Trace("EhllBridge.Detach");

            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {

                        // NotConnected is returned when no wrapper exists, which is the case when
                        // Release runs after a failed Initialize.
                        TerminalResultCode res = TerminalResultCode.NotConnected;

                        if (_ehllWrapper != null)
                        {
                            ReturnCode code = (ReturnCode)_ehllWrapper.Disconnect();
                            LogHelper.CheckError(code, "EhllBridge.Detach error");
                            // Only Success maps to Success and every other EHLLAPI code becomes
                            // Error; a dispatch exception instead gives EhllErrAttach.
                            res = (code == ReturnCode.Success) ? TerminalResultCode.Success : TerminalResultCode.Error;
                        }

                        return res;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.Detach dispatch exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrAttach;
            }

        }

        /// <summary>
        /// get all colors on screen
        /// </summary>
        /// <param name="screenInformation"></param>
        /// <returns></returns>
        public TerminalResultCode GetScreenColorsInformation(out byte[] screenInformation)
        {           

            // The out parameter is set first so callers get null whenever dispatch throws.
            screenInformation = null;
            Log.Instance.Trace("EhllBridge.GetScreenColorsInformation");

            try
            {

                // Out parameters cannot be captured by a lambda, so the buffer is filled through
                // this local and copied out after Invoke returns.
                byte[] tmpScreenInformation = null;
                
                
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        return InternalGetScreenColorsInformation(out tmpScreenInformation);
                    }
                );

                screenInformation = tmpScreenInformation;

                return res;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.GetScreenColorsInformation dispatch exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrReadScreen;
            }
        }

        /// <summary>
        /// Gets all colors on screen
        /// </summary>
        /// <param name="screenInformation"></param>
        /// <returns>operation result</returns>
        private TerminalResultCode InternalGetScreenColorsInformation(out byte[] screenInformation)
        {
            Log.Instance.Trace("EhllBridge.InternalGetScreenColorsInformation");

            // Extended attributes are switched on only for this read, so the buffer carries
            // attribute bytes, and switched off right after so later text reads get plain
            // characters. The return codes of both switches are not checked.
            EnableExtendedFieldAttributes(true);
            ReturnCode code = (ReturnCode)_ehllWrapper.ReadScreenInformation(out screenInformation);
            EnableExtendedFieldAttributes(false);

            Log.Instance.Trace("EhllBridge.InternalGetScreenColorsInformation - exit: {0}", code);

            // Only the read's own code decides the result; screenInformation is passed out as the
            // wrapper filled it, whatever the code.
            return code != ReturnCode.Success
                ? TerminalResultCode.EhllErrReadScreen
                : TerminalResultCode.Success;
        }

        /// <summary>
        /// translates lower 4 bits of attribute in the corresponding color
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="defaultColor"></param>
        /// <returns>-</returns>
        private static Color GetColor(byte attribute, Color defaultColor)
        {
            // Only the low four bits are used, so every attribute maps to one of 16 colors; for
            // example, 0x2E masks to 0x0E, which gives Yellow.
            attribute &= 0x0F;
            switch (attribute)
            {
                // Two values share each of two colors: 0x00 and 0x0A both give LightGreen, and
                // 0x07 and 0x0F both give White.
                case 0x00:
                    return Color.LightGreen;
                case 0x01:
                    return Color.Blue;
                case 0x02:
                    return Color.Green;
                case 0x03:
                    return Color.Cyan;
                case 0x04:
                    return Color.Red;
                case 0x05:
                    return Color.Magenta;
                case 0x06:
                    return Color.Brown;
                case 0x07:
                    return Color.White;
                case 0x08:
                    return Color.Gray;
                case 0x09:
                    return Color.LightBlue;
                case 0x0A:
                    return Color.LightGreen;
                case 0x0B:
                    return Color.LightCyan;
                case 0x0C:
                    return Color.LightCoral;
                case 0x0D:
                    return Color.LightPink;
                case 0x0E:
                    return Color.Yellow;
                case 0x0F:
                    return Color.White;
                default:
                    return defaultColor;
            }
        }

        /// <summary>
        /// internal function to get field color
        /// </summary>
        /// <param name="position"></param>
        /// <param name="screenInformation"></param>
        /// <param name="defaultColor"></param>
        /// <returns></returns>
        private static Color InternalGetFieldColor(int position, byte[] screenInformation, Color defaultColor)
        {
            // Converts a 1-based screen position to the index of its attribute byte, in a buffer
            // with two bytes per cell: (position - 1) * 2 + 1. Position 1 gives index 1 and
            // position 81 gives index 161.
            position--;
            position *= 2;
            position++;

            // A null buffer, a position of 0 or less (index -1 or lower), or an index past the end
            // returns the default color instead of throwing.
            if (
                screenInformation != null
                && position >= 0
                && position < screenInformation.Length
                )
            {
                return GetColor(screenInformation[position], defaultColor);
            }

            return defaultColor;
        }

        /// <summary>
        /// get field color at the specified position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="screenInformation"></param>
        /// <returns></returns>
        private static Color InternalGetFieldColor(int position, byte[] screenInformation)
        {
            return InternalGetFieldColor(position, screenInformation, DEFAULT_COLOR);
        }

        /// <summary>
        /// get field color at the specified specified row/column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="screenInformation"></param>
        /// <returns></returns>
        private Color InternalGetFieldColor(int row, int column, byte[] screenInformation)
        {
            // The conversion's return code is not checked; the position the wrapper writes is
            // looked up in the buffer the caller passed in.
            int position = 0;
            _ehllWrapper.ConvertPosition(row, column, out position);

            return InternalGetFieldColor(position, screenInformation);
        }

        /// <summary>
        /// get field color at the specified specified row/column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="screenInformation"></param>
        /// <returns></returns>
        public Color GetFieldColor(int row, int column, byte[] screenInformation)
        {            
            Log.Instance.Trace("EhllBridge.GetFieldColor");
            try
            {
                // Only the position conversion needs the STA thread. The color lookup depends only
                // on the buffer passed in, and any dispatch exception yields DEFAULT_COLOR.
                return (Color)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position = 0;
                        _ehllWrapper.ConvertPosition(row, column, out position);

                        return InternalGetFieldColor(position, screenInformation);
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.GetFieldColor: {0}", ex.ToString());
                return DEFAULT_COLOR;
            }
        }

        /// <summary>
        /// get list of fields based on text buffer 
        /// </summary>
        /// <param name="fullText">screen content</param>
        /// <param name="fields">collection of fields</param>
        /// <returns>operation result</returns>
        public TerminalResultCode GetFields(string fullText, out List<TerminalField> fields)
        {

            Log.Instance.Trace("EhllBridge.GetFields");
            // Fields are gathered into tmp inside the lambda and copied into the out list
            // afterwards, because out parameters cannot be used in a lambda; if an exception
            // escapes, fields stays an empty list.
            List<TerminalField> tmp = new List<TerminalField>();

            fields = new List<TerminalField>();

            try
            {
                // The cached size is used as it is; it comes from the last QueryScreenResolution
                // in Attach or GetScreenText, and GetFields does not refresh it.
                ScreenSize screenSize = GetScreenSize();


                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        // get screen information (colors, field attributes)
                        byte[] screenInformation = null;
                        // The result code is not checked; a failed read is handled by the null and
                        // length checks on the buffer below.
                        InternalGetScreenColorsInformation(out screenInformation);

                        
                        // Repeats the switch to normal mode before the screen text read and the
                        // field copies that follow.
                        EnableExtendedFieldAttributes(false); // switch back to normal mode

                        if (screenInformation != null)
                        {
                            // A buffer shorter than two bytes per cell is discarded, so every
                            // field gets DEFAULT_COLOR instead of colors from a partial read. On a
                            // 24 by 80 screen the buffer needs at least 3840 bytes.
                            if (screenInformation.Length < 2 * screenSize.Rows * screenSize.Columns)
                            {
                                screenInformation = null;
                            }
                        }

                        // Text passed in by the caller is used as it is; only a null or empty
                        // value triggers a fresh read of the whole screen.
                        if (string.IsNullOrEmpty(fullText))
                        {
                            TerminalResultCode screenTextCode = InternalGetScreenText(screenSize, out fullText);
                            if (!TerminalResultCode.Success.Equals(screenTextCode))
                            {
                                // A KeyboardLocked result keeps the text returned by the inhibited
                                // read; any other failure clears the text, so fields then rely
                                // only on their EHLLAPI copies.
                                if (!TerminalResultCode.KeyboardLocked.Equals(screenTextCode))
                                {
                                    fullText = string.Empty;
                                }
                            }
                        }
                       
                        // Unprotected fields are collected first and protected fields second, both
                        // into the same list. The result reports the first pass if it failed,
                        // otherwise the second.
                        TerminalResultCode resU = InternalGetFields(false, screenInformation, screenSize.Rows * screenSize.Columns, ref tmp, fullText);
                        // Both passes use the same screen text and color buffer and scan up to
                        // Rows * Columns. InternalGetFields returns Success on every path, so the
                        // result is Success unless dispatch throws.
                        TerminalResultCode resP = InternalGetFields(true, screenInformation, screenSize.Rows * screenSize.Columns, ref tmp, fullText);

                        Log.Instance.Trace("EhllBridge.GetFields : {0}, {1}", resU, resP);
                        return resU != TerminalResultCode.Success ? resU : resP;
                    }
                );

                // Runs only after Invoke has returned, so the caller's list is filled once, from
                // the finished temporary list.
                fields.AddRange(tmp);
                Log.Instance.Trace("EhllBridge.GetFields : {0}, #fields={1}", res, fields.Count);

                return res;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("GetFields exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }
        }

        /// <summary>
        /// get current screen size
        /// </summary>
        /// <returns></returns>
        public ScreenSize GetScreenSize()
        {
            // Returns the cached size without querying the host; Attach or GetScreenText refresh
            // it.
            return _screenSize; 
        }

        /// <summary>
        /// gets current terminal type
        /// </summary>
        /// <param name="terminalType"></param>
        /// <returns></returns>
        public TerminalResultCode GetTerminalType(out TerminalType terminalType)
        {

            Log.Instance.Trace("EhllBridge.GetTerminalType");
            // This default stays in the out parameter whenever the method returns an error.
            terminalType = TerminalType.Terminal3270;

            try
            {
                char t = (char)StaWorkingThread.Invoke(
                    () =>
                    {
                        byte[] phdStatusBuf = null;
                        ReturnCode code = (ReturnCode)_ehllWrapper.QuerySessionStatus(out phdStatusBuf);
                        LogHelper.CheckError(code, "EhllBridge.GetTerminalType error");

                        if (code == ReturnCode.Success && phdStatusBuf != null)
                        {
                            // Reads one status byte as a character, from index 12 in enhanced mode
                            // or index 9 otherwise. A failed query returns character 0, which
                            // falls to the default branch below.
                            char terminal = (char)phdStatusBuf[EnhancedMode ? 12 : 9];
                            return terminal;
                        }

                        return (char)0;
                    }                
                );

                // Only three characters are recognized; for example, a status byte of 'F' yields
                // Terminal5250.
                switch (t)
                {
                    case 'D': // IBM 3270
                        terminalType = TerminalType.Terminal3270;
                        break;
                    case 'F': // IBM 5250
                        terminalType = TerminalType.Terminal5250;
                        break;
                    case 'H': // Minframe VT:
                        terminalType = TerminalType.TerminalVT;
                        break;
                    // Any other character, including 0 from a failed query, returns
                    // EhllQuerySessionError with terminalType left at Terminal3270.
                    default:
                        return TerminalResultCode.EhllQuerySessionError;
                }

                return TerminalResultCode.Success;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.GetTerminalType exception: {0}", ex.ToString());
                return TerminalResultCode.EhllQuerySessionError;
            }            
        }

        /// <summary>
        /// Internal function to get fields
        /// </summary>
        /// <param name="screenInfo"></param>
        /// <param name="screenSize"></param>
        /// <param name="fullText"></param>
        /// <param name="fields">output list of fields</param>
        /// <param name="protectedFields"></param>
        /// <returns>operation result</returns>
        private TerminalResultCode InternalGetFields(bool protectedFields, byte[] screenInfo, int screenSize, ref List<TerminalField> fields, string fullText)
        {

            // Scan positions are 1-based, and the loop ends once pos reaches screenSize, the cell
            // count passed in.
            int pos = 1;

            while (pos < screenSize)
            {
                ReturnCode code;

                int fieldPosition = 0;
                int fieldLength = 0;

                int row = 0;
                int col = 0;

                string fieldText = string.Empty;

                // Asks the wrapper for the next field start of the requested kind, protected or
                // unprotected, searching from pos.
                code = (ReturnCode)_ehllWrapper.FindNextFieldPosition(pos, protectedFields, out fieldPosition);

                // FindNextField from 1 to 1 causes infinite loop
                // if the last field is in the first position, fix it
                if (pos == 1)
                {
                    // init keeps the forward result. The backward search result is kept only if it
                    // succeeded and did not move past init; otherwise init is restored and the
                    // code is forced to Success.
                    int init = fieldPosition;

                    code = (ReturnCode)_ehllWrapper.FindPrevFieldPosition(fieldPosition, protectedFields, out fieldPosition);

                    if (code != ReturnCode.Success || init < fieldPosition)
                    {
                        fieldPosition = init;
                        code = ReturnCode.Success;
                    }
                }

                // A zero-length answer at this step moves the scan forward by one cell and
                // searches again.
                if (ReturnCode.ZeroLengthField == code)
                {
                    pos++;
                    continue;
                }

                // Besides errors, this stops the loop when the returned position is at or before
                // pos, so every pass that reaches the field code moves pos forward.
                if (code != ReturnCode.Success || fieldPosition <= pos)
                {
                    // if there is a problem with EHLL api or no fields were found, exit
                    break;
                }
                else
                {
                    // The length is measured at the field start; a zero-length answer moves pos to
                    // that start and searches again from there.
                    code = (ReturnCode)_ehllWrapper.FindCurrentFieldLength(fieldPosition, out fieldLength);

                    if (ReturnCode.ZeroLengthField == code) // if zero length field, exit
                    {
                        pos = fieldPosition;
                        continue;
                    }
                    
                    LogHelper.CheckError(code, "EhllBridge.InternalGetFields FindCurrentFieldLength error");

                    if (code == ReturnCode.Success)
                    {
                        // Length starts as the full field length and is cut down below if the
                        // field wraps.
                        TerminalField field = new TerminalField();
                        field.Length = fieldLength;

                        code = (ReturnCode)_ehllWrapper.ConvertPosition(fieldPosition, out row, out col);
                        LogHelper.CheckError(code, "EhllBridge.InternalGetFields ConvertPosition error");

                        if (code == ReturnCode.Success)
                        {
                            field.RowStart = row;
                            field.ColStart = col;
                        }

                        // 1. try to get field text through ehllapi
                        code = (ReturnCode)_ehllWrapper.CopyFieldToString(fieldPosition, fieldLength, out fieldText);
                        LogHelper.CheckError(code, "EhllBridge.InternalGetFields CopyFieldToString error");

                        // Inhibited counts as a usable copy, so text read while the keyboard is
                        // locked is still taken.
                        if (ReturnCode.Success.Equals(code) || ReturnCode.Inhibited.Equals(code))
                        {
                            field.Text = fieldText;
                        }
                        // 2. try to extract it from full screen text
                        else if (!string.IsNullOrEmpty(fullText)) 
                        {
                            // The screen text is 0-based while fieldPosition is 1-based, hence the
                            // -1; SafeSubstring shortens or empties the result when the text is
                            // shorter than expected.
                            field.Text = SafeSubstring(fullText, fieldPosition - 1, fieldLength);                            
                        }

                        field.Protected = protectedFields;

                        // The color comes from the attribute byte of the field's first cell and is
                        // stored as an ARGB integer.
                        field.ForegroundColor = InternalGetFieldColor(fieldPosition, screenInfo).ToArgb();

                        // Converts the field's last cell, fieldPosition + fieldLength - 1, to a
                        // row and column. For a 10-cell field at position 82 on an 80-column
                        // screen, that is position 91: row 2, column 11.
                        code = (ReturnCode)_ehllWrapper.ConvertPosition(fieldPosition + fieldLength - 1, out row, out col);
                        LogHelper.CheckError(code, "EhllBridge.InternalGetFields ConvertPosition error");

                        if (code == ReturnCode.Success)
                        {
                            // An end row before the start row means the field runs past the last
                            // screen cell and continues at the top. The first part is cut at the
                            // bottom-right corner. For example, on 24x80 with a start at row 23,
                            // column 11, the first part's length is (24-23+1)*80-11+1 = 150.
                            if (row < field.RowStart)
                            {
                                // field wraps around, split it
                                field.RowEnd = _screenSize.Rows;
                                // The first part is clipped at the bottom-right cell using the
                                // cached _screenSize rather than the screenSize argument.
                                field.ColEnd = _screenSize.Columns;
                                field.Length = (_screenSize.Rows - field.RowStart + 1) * _screenSize.Columns - field.ColStart + 1;
                                // The text is split at the same point as the length: the first
                                // field.Length characters stay in this part and the rest go to the
                                // second.
                                field.Text = fieldText.Substring(0, field.Length);

                                TerminalField field2 = field.Clone();

                                // The second part starts at row 1, column 1 and covers the cells
                                // left over from the first part.
                                field2.RowStart = 1;
                                field2.ColStart = 1;
                                // The end coordinates come from the remaining cell count. With
                                // fieldLength 200 and a first part of 150 on 80 columns, the 50
                                // remaining cells end at row 49 / 80 + 1 = 1, column 49 % 80 + 1 =
                                // 50.
                                field2.RowEnd = (fieldLength - field.Length - 1) / _screenSize.Columns + 1;
                                field2.ColEnd = (fieldLength - field.Length - 1) % _screenSize.Columns + 1;
                                field2.Length = fieldLength - field.Length;
                                field2.Text = fieldText.Substring(field.Length);

                                // field2 is added before field, so in the list the wrapped tail at
                                // the top of the screen comes ahead of its first part.
                                fields.Add(field2);

                            }
                            else
                            {
                                field.RowEnd = row;
                                field.ColEnd = col;
                            }
                        }

                        fields.Add(field);
                    }

                    // The next search starts at the field's last cell; for example, a 10-cell
                    // field at position 82 moves pos to 91.
                    pos = fieldPosition + fieldLength - 1;
                }
            }

            // Every exit from the loop ends here with Success, including the breaks on EHLLAPI
            // errors; such errors only show up as fewer fields.
            return TerminalResultCode.Success;
        }

        /// <summary>
        /// enable screen updates notification
        /// </summary>
        /// <returns>operation result</returns>
        public TerminalResultCode StartNotification()
        {
            // Paired with StopNotification; QueryUpdate polls the wrapper for host updates, and
            // any code other than Success maps to EhllErrNotification.
            Log.Instance.Trace("EhllBridge.StartNotification");

            try
            {

                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.StartHostNotification();
                        Log.Instance.Trace("EhllBridge.StartNotification : {0}", code);
                        return (code != ReturnCode.Success) ? TerminalResultCode.EhllErrNotification : TerminalResultCode.Success;
                    }
                );
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.StartNotification exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }
        }

        /// <summary>
        /// disable screen updates notification
        /// </summary>
        /// <returns>operation result</returns>
        public TerminalResultCode StopNotification()
        {
            Log.Instance.Trace("EhllBridge.StopNotification");

            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.StopHostNotification();
                        Log.Instance.Trace("EhllBridge.StopNotification : {0}", code);
                        return (code != ReturnCode.Success) ? TerminalResultCode.EhllErrNotification : TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.StopNotification exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }
        }

        /// <summary>
        /// query with host was updated
        /// </summary>
        /// <param name="hostUpdated"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode QueryUpdate(out bool hostUpdated)
        {
            // The out parameter is cleared first and the lambda works on a local copy, which is
            // copied back only after Invoke returns.
            bool hostUpdatedTmp = hostUpdated = false;            

            try
            {
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.QueryHostUpdate();
                        // CommDisonnected and OIAAndHostChanged both count as an update and are
                        // reported as Success; a plain Success means no update, and any other code
                        // gives Error.
                        if (ReturnCode.CommDisonnected == code
                            || ReturnCode.OIAAndHostChanged == code)
                        {
                            hostUpdatedTmp = true;
                            code = ReturnCode.Success;
                        }

                        return (code != ReturnCode.Success) ? TerminalResultCode.Error : TerminalResultCode.Success;
                    }
                );

                // A dispatch exception skips this line, so hostUpdated stays false and
                // EhllErrNotification is returned.
                hostUpdated = hostUpdatedTmp;

                return res;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.QueryUpdate exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }

        }

        /// <summary>
        /// Get current field text
        /// </summary>
        /// <param name="field"></param>
        /// <param name="text"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode GetFieldText(TerminalField field, out string text)
        {

            Log.Instance.Trace("EhllBridge.GetFieldText");

            string textTmp = text = string.Empty;

            try
            {
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position;
                        // The field is found from its stored start row and column; its length is
                        // then measured on the live screen rather than taken from field.Length.
                        ReturnCode code = (ReturnCode)_ehllWrapper.ConvertPosition(field.RowStart, field.ColStart, out position);
                        LogHelper.CheckError(code, "EhllBridge.GetFieldText - ConvertPosition error");

                        if (code == ReturnCode.Success)
                        {
                            int fieldLen = 0;
                            code = (ReturnCode)_ehllWrapper.FindCurrentFieldLength(position, out fieldLen);
                            LogHelper.CheckError(code, "EhllBridge.GetFieldText - FindCurrentFieldLength error");
                            if (code == ReturnCode.Success)
                            {
                                code = (ReturnCode)_ehllWrapper.CopyFieldToString(position, fieldLen, out textTmp);
                                LogHelper.CheckError(code, "EhllBridge.GetFieldText - CopyFieldToString error");

                                // Falls back to the full screen text, read with the cached
                                // _screenSize, and cuts the field out of it at the 0-based index
                                // position - 1.
                                if (code != ReturnCode.Success) // if no field text
                                {
                                    string screenText;

                                    // extract text from full screen

                                    if (TerminalResultCode.Success.Equals(InternalGetScreenText(_screenSize, out screenText)))
                                    {
                                        // Success is returned even when the substring is shortened
                                        // or empty, as long as the screen read itself succeeded.
                                        textTmp = SafeSubstring(screenText, position - 1, fieldLen);
                                        return TerminalResultCode.Success;
                                    }
                                }

                            }
                        }

                        // If the fallback read fails, code still holds the failed copy result, so
                        // Error is returned and text keeps what CopyFieldToString wrote.
                        return (code != ReturnCode.Success) ? TerminalResultCode.Error : TerminalResultCode.Success;
                    }
                );

                text = textTmp;                

                Log.Instance.Trace("EhllBridge.GetFieldText : {0}", res);

                return res;

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.GetFieldText exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }
        }

        /// <summary>
        /// Set field text
        /// </summary>
        /// <param name="field"></param>
        /// <param name="text"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode SetFieldText(TerminalField field, string text)
        {

            Log.Instance.Trace("EhllBridge.SetFieldText");
            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position;

                        // if empty text, exit success
                        if (string.IsNullOrEmpty(text))
                        {
                            // Null or empty text returns Success without converting the position
                            // or calling the host.
                            return TerminalResultCode.Success;
                        }

                        ReturnCode code = (ReturnCode)_ehllWrapper.ConvertPosition(field.RowStart, field.ColStart, out position);
                        LogHelper.CheckError(code, "EhllBridge.SetFieldText - ConvertPosition error");
                        if (code == ReturnCode.Success)
                        {
                            // Writes from the field's start position; field.Length is not passed,
                            // so how much text fits is left to the wrapper and the host.
                            code = (ReturnCode)_ehllWrapper.CopyStringToField(position, text);
                            LogHelper.CheckError(code, "EhllBridge.SetFieldText - CopyStringToField error");
                        }

                        return (code != ReturnCode.Success) ? TerminalResultCode.Error : TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.SetFieldText exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }

        }

        /// <summary>
        /// send keys to the emulator
        /// </summary>
        /// <param name="keys"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode SendKeys(string keys)
        {
            Log.Instance.Trace("EhllBridge.SendKeys");

            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {

                        // Null or empty input returns Success without calling the host.
                        if (string.IsNullOrEmpty(keys))
                        {
                            return TerminalResultCode.Success;
                        }

                        // The whole key string goes to the wrapper in one call, and any code other
                        // than Success gives Error.
                        ReturnCode code = (ReturnCode)_ehllWrapper.SendStr(keys);
                        LogHelper.CheckError(code, "EhllBridge.SendKeys error");

                        return (code != ReturnCode.Success) ? TerminalResultCode.Error : TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.SendKeys exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }
        }

        /// <summary>
        /// move cursor at the specified row and column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode MoveCursor(int row, int column)
        {

            Log.Instance.Trace("EhllBridge.MoveCursor");

            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position;

                        // The cursor is moved only after the conversion succeeds; a failure at
                        // either step returns Error.
                        ReturnCode code = (ReturnCode)_ehllWrapper.ConvertPosition(row, column, out position);
                        LogHelper.CheckError(code, "EhllBridge.MoveCursor - ConvertPosition error");
                        if (code != ReturnCode.Success) { return TerminalResultCode.Error; }

                        code = (ReturnCode)_ehllWrapper.SetCursorPos(position);
                        LogHelper.CheckError(code, "EhllBridge.MoveCursor - SetCursorPos error");
                        if (code != ReturnCode.Success) { return TerminalResultCode.Error; }

                        return TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.MoveCursor exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }
        }

        /// <summary>
        /// get current cursor position
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode GetCursor(out int row, out int column)
        {

            // Both out values start as InvalidCoordinate and keep it when GetCursorPos fails or
            // dispatch throws.
            int rowTmp = TerminalField.InvalidCoordinate;
            int colTmp = TerminalField.InvalidCoordinate;
            row = column = TerminalField.InvalidCoordinate;

            try
            {
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position;

                        ReturnCode code = (ReturnCode)_ehllWrapper.GetCursorPos(out position);
                        LogHelper.CheckError(code, "EhllBridge.GetCursor - GetCursorPos error");
                        if (code != ReturnCode.Success) { return TerminalResultCode.Error; }

                        code = (ReturnCode)_ehllWrapper.ConvertPosition(position, out rowTmp, out colTmp);
                        LogHelper.CheckError(code, "EhllBridge.GetCursor - ConvertPosition error");
                        if (code != ReturnCode.Success) { return TerminalResultCode.Error; }

                        return TerminalResultCode.Success;
                    }
                );

                // Copied from the locals only after Invoke, because out parameters cannot be
                // written from inside the lambda.
                row = rowTmp;
                column = colTmp;

                return res;

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.GetCursor exception: {0}", ex.ToString());
                return TerminalResultCode.EhllError;
            }

        }

        /// <summary>
        /// Pings current session
        /// </summary>
        /// <returns>-</returns>
        public bool Ping()
        {
            try
            {

                return (bool)StaWorkingThread.Invoke(
                    () =>
                    {
                        int position;

                        // Reading the cursor position serves as the liveness check: the result is
                        // true only when it returns Success, and false when dispatch throws.
                        ReturnCode code = (ReturnCode)_ehllWrapper.GetCursorPos(out position);
                        LogHelper.CheckError(code, "EhllBridge.Ping - GetCursorPos error");

                        return (code == ReturnCode.Success);
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.Ping exception: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// enable connection events
        /// </summary>
        /// <returns>operation result</returns>
        public TerminalResultCode StartCommNotification()
        {
            // Uses the same dispatch and error mapping as StartNotification, but turns on
            // connection events, which QueryCommUpdate later reads.
            try
            {

                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.StartCommunicationNotification();
                        LogHelper.CheckError(code, "EhllBridge.StartCommNotification error");
                        return (code != ReturnCode.Success) ? TerminalResultCode.EhllErrNotification : TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.StartCommNotification exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }
        }

        /// <summary>
        /// disable connection events
        /// </summary>
        /// <returns>operation result</returns>
        public TerminalResultCode StopCommNotification()
        {
            // Counterpart of StartCommNotification; any code other than Success, or a dispatch
            // exception, gives EhllErrNotification.
            try
            {
                return (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.StopCommunicationNotification();
                        LogHelper.CheckError(code, "EhllBridge.StopCommNotification error");
                        return (code != ReturnCode.Success) ? TerminalResultCode.EhllErrNotification : TerminalResultCode.Success;
                    }
                );

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.StopCommNotification exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }
        }

        /// <summary>
        /// query connection event
        /// </summary>
        /// <param name="updated"></param>
        /// <param name="connected"></param>
        /// <returns>operation result</returns>
        public TerminalResultCode QueryCommUpdate(out bool updated, out bool connected)
        {
            // Both out values start false and are copied from the locals after Invoke; a dispatch
            // exception leaves them false and returns EhllErrNotification.
            bool commUpdated = updated = false;
            bool commConnected = connected = false;

            try
            {
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        ReturnCode code;

                        code = (ReturnCode)_ehllWrapper.QueryCommunicationEvent();

                        // CommConnected sets both flags and CommDisonnected sets only updated. A
                        // plain Success means no event, and any other code gives
                        // EhllQueryCommError with both flags false.
                        if (ReturnCode.CommConnected == code)
                        {
                            commUpdated = true;
                            commConnected = true;

                            return TerminalResultCode.Success;
                        }
                        else if (ReturnCode.CommDisonnected == code)
                        {
                            commUpdated = true;
                            commConnected = false;

                            return TerminalResultCode.Success;
                        }
                        else if (code != ReturnCode.Success)
                        {
                            return TerminalResultCode.EhllQueryCommError;
                        }

                        return TerminalResultCode.Success;
                    }
                );

                updated = commUpdated;
                connected = commConnected;
                return res;
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.QueryCommUpdate exception: {0}", ex.ToString());
                return TerminalResultCode.EhllErrNotification;
            }

        }

        /// <summary>
        /// internal method for setting parameters of the session in enhanced mode
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        private ReturnCode EnableExtendedFieldAttributes(bool enable)
        {
            // "EAB XLATE" turns extended attribute bytes and their translation on, and "NOEAB
            // NOXLATE" turns both off; only InternalGetScreenColorsInformation turns them on.
            ushort res = _ehllWrapper.SetSessionParameters(enable ? "EAB XLATE" : "NOEAB NOXLATE");
            LogHelper.CheckError((ReturnCode)res, "EhllBridge.EnableExtendedFieldAttributes error");

            return (ReturnCode)res;
        }

        /// <summary>
        /// verify if the host is inhibited
        /// </summary>
        /// <returns></returns>
        public bool IsReady()
        {
            Log.Instance.Trace("EhllBridge.IsReady");

            try
            {
                return (bool)StaWorkingThread.Invoke(
                    () =>
                    {

                        // Readiness depends on Wait's result: Success means ready, while any other
                        // code or an exception gives false.
                        ReturnCode code = (ReturnCode)_ehllWrapper.Wait();
                        LogHelper.CheckError(code, "EhllBridge.IsReady Wait error");

                        return (code == ReturnCode.Success);
                    }
                );
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.IsReady exception: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// gets all screen text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public TerminalResultCode GetScreenText(out string text)
        {

            text = string.Empty;

            Log.Instance.Trace("EhllBridge.GetScreenText");

            string tmpText = string.Empty;

            try
            {
                // The size is refreshed first in its own Invoke so the read below covers the
                // current screen; an exception there skips the read and returns EhllErrReadScreen.
                StaWorkingThread.Invoke(() => QueryScreenResolution());

                ScreenSize size = GetScreenSize();

                // Reads Rows * Columns characters, so a 24 by 80 screen gives 1920 characters.
                TerminalResultCode res = (TerminalResultCode)StaWorkingThread.Invoke(
                    () =>
                    {
                        return InternalGetScreenText(size, out tmpText);
                    }
                );

                text = tmpText;

                return res;      

            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.IsReady GetScreenText: {0}", ex.ToString());
                return TerminalResultCode.EhllErrReadScreen;
            }
        }

        /// <summary>
        /// internal get screen text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private TerminalResultCode InternalGetScreenText(ScreenSize screenSize, out string text)
        {
            Log.Instance.Trace("EhllBridge.InternalGetScreenText");

            text = string.Empty;

            try
            {                
                // Attributes are turned off first, so this read runs in normal mode even if a
                // color read left extended attributes on; the switch's code is not checked.
                EnableExtendedFieldAttributes(false); // switch back to normal mode

                // Reads screenSize.Rows * screenSize.Columns characters starting at position 1,
                // using the size chosen by the caller.
                ReturnCode code = (ReturnCode)_ehllWrapper.ReadScreen(1, screenSize.Rows * screenSize.Columns, out text);
                LogHelper.CheckError(code, "EhllBridge.InternalGetScreenText error reading screen");

                switch (code)
                {
                    case ReturnCode.Success: return TerminalResultCode.Success;
                    // Inhibited maps to KeyboardLocked with the text still returned, and GetFields
                    // accepts such text.
                    case ReturnCode.Inhibited: return TerminalResultCode.KeyboardLocked;
                    default: return TerminalResultCode.EhllErrReadScreen;
                }                
            }
            catch (Exception ex)
            {
                Log.Instance.Error("EhllBridge.InternalGetScreenText InternalGetScreenText: {0}", ex.ToString());
                return TerminalResultCode.EhllErrReadScreen;
            }
        }

        /// <summary>
        /// method to avoid exceptions when substring the returned text of
        /// an unfinished screen update
        /// </summary>
        /// <param name="text"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static string SafeSubstring(string text, int start, int length)
        {

            // start is 0-based; a non-positive length, a start outside the text or an empty text
            // gives an empty string.
            if (length <= 0 || start < 0 || start >= text.Length || string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // A range that runs past the end is clipped: for a 1920-character text, start 1910 and
            // length 20 return the last 10 characters.
            if (start + length - 1 >= text.Length)
            {
                return text.Substring(start);
            }
            else
            {
                return text.Substring(start, length);
            }
        }
    }
}
