using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace UiPath.Terminal.Native
{
    /// <summary>
    /// Only TTermDotnet is loaded and used to probe for the content folder; the other names are not
    /// referenced here.
    /// </summary>
    internal class DllsToLoad
    {
        public const string TurbosoftTTerm = "Turbosoft.TTerm.dll";
        public const string TurbosoftTTermCore = "Turbosoft.TTermCore.dll";
        public const string TTermDotnet = "ttermdotnet.dll";
    }

    /// <summary>
    /// Central location for loading the native DLLs that ship alongside this assembly.
    /// The DLLs are placed in an output folder, and this class looks for that folder
    /// among several candidate locations (matching the bitness of the current process)
    /// and loads the libraries from there.
    /// </summary>
    internal static class NativeLoader
    {
        #region Member Variables

        /// <summary>
        /// Holds only the handles that loaded successfully. UnloadLibraries empties it when the
        /// process exits or the domain unloads.
        /// </summary>
        private static readonly List<IntPtr> s_loadedLibraries;
        private static string s_nativeContentFolder;

        /// <summary>
        /// For nuget extracted directly into project.
        /// </summary>
        private const string BUILD_FOLDER = "build";

        /// <summary>
        /// Sub-folder holding the 32-bit binaries.
        /// </summary>
        private const string X86_FOLDER = "x86";

        private const string X64_FOLDER = "x64";

        /// <summary>
        /// For the localized dev environments (UiArch/src/activities.<product>/<platform>).
        /// </summary>
        private const string UP_FOLDER = "..";

        #endregion Member Variables

        #region Constructor

        static NativeLoader()
        {
            s_loadedLibraries = new List<IntPtr>();
            AppDomain.CurrentDomain.ProcessExit += CurrentDomainProcessExit;
            AppDomain.CurrentDomain.DomainUnload += CurrentDomainDomainUnload;
        }

        #endregion Constructor

        #region Public Methods

        public static void Init()
        {
            // Save the location of where we are right now
            int bufferSize = 10 * 1024;
            StringBuilder buffer = new StringBuilder(bufferSize);
            // A result of 0 means no DLL directory was set, so the finally block passes null,
            // which restores the default search order.
            int oldDirectoryLength = NativeMethods.GetDllDirectory(bufferSize, buffer);

            // Set the location of the dependencies
            NativeMethods.SetDllDirectory(GetContentFolder());

            try
            {
                // While the directory is set, dependencies of ttermdotnet.dll also resolve from
                // the content folder.
                LoadLibraries();
            }
            finally
            {
                // Go back to where we were when we got here
                NativeMethods.SetDllDirectory(oldDirectoryLength > 0 ? buffer.ToString() : null);
            }
        }

        #endregion Public Methods

        #region Private Methods

        internal static void LoadLibraries()
        {
            LoadLibrary(DllsToLoad.TTermDotnet);
        }

        internal static void UnloadLibraries()
        {
            var stopwatch = Stopwatch.StartNew();
            // Retries for at most 5 s. Walking backwards keeps indexes valid while entries are
            // removed. A handle leaves the list once the native call returns false.
            while (s_loadedLibraries.Count > 0 && stopwatch.ElapsedMilliseconds < 5 * 1000)
                for (var i = s_loadedLibraries.Count - 1; i >= 0; i--)
                {
                    var loadedLibrary = s_loadedLibraries[i];
                    if (!NativeMethods.FreeLibrary(loadedLibrary)) s_loadedLibraries.Remove(loadedLibrary);
                }
        }

        /// <summary>
        /// A failed load is only traced: nothing is thrown and no handle is kept.
        /// </summary>
        private static void LoadLibrary(string name)
        {
            // Render the fully qualified path from the file name
            string path = Path.Combine(GetContentFolder(), name);

            // Load the library
            IntPtr nativeLibrary = NativeMethods.LoadLibrary(path);

            // Validate success
            if (nativeLibrary == IntPtr.Zero)
            {
                Trace.WriteLine("FAIL: LoadLibrary " + path);
                return;
            }

            // Save off the handle so we can reverse it later
            Trace.WriteLine("LoadLibrary " + path);
            s_loadedLibraries.Add(nativeLibrary);
        }

        /// <summary>
        /// Computed once and cached. Example for a 64-bit process in D:\a\b\c, the probe order is
        /// D:\a\build\x64, D:\a\b\c\build\x64, D:\a\b\c\x64, then D:\a\b\x64. If none holds
        /// ttermdotnet.dll, the assembly folder itself is used.
        /// </summary>
        private static string GetContentFolder()
        {
            // Check for cached values
            if (s_nativeContentFolder != null)
                return s_nativeContentFolder;

            // Get the executing assembly path
            string current = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty).LocalPath;
            // Cached before probing, so an exception still leaves the assembly folder as the
            // result.
            s_nativeContentFolder = current;

            try
            {
                foreach (var candidate in GetContentFolderCandidates())
                {
                    // Realize the nuget folder
                    var test = Path.GetFullPath(Path.Combine(current, candidate));

                    // Check the bitness of the folder
                    test = Path.Combine(test, Environment.Is64BitProcess ? X64_FOLDER : X86_FOLDER);

                    // Check for existing files
                    if (File.Exists(Path.Combine(test, DllsToLoad.TTermDotnet)))
                    {
                        // Make the cache
                        s_nativeContentFolder = test;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }

            return s_nativeContentFolder;
        }

        /// <summary>
        /// The order matters because the first folder containing the DLL wins.
        /// </summary>
        internal static IEnumerable<string> GetContentFolderCandidates()
        {
            // local folder location for the studio repository UiArch\src\activities.core
            yield return Path.Combine(UP_FOLDER, UP_FOLDER, BUILD_FOLDER);

            // stora folder location, ... repo folder is the root
            yield return BUILD_FOLDER;

            // local folder location
            yield return string.Empty;

            // local folder location for the studio repository i.e. UiArch\src\activities.core\build
            yield return UP_FOLDER;
        }

        #endregion Private Methods

        #region Event Handlers

        private static void CurrentDomainProcessExit(object sender, EventArgs e)
        {
            UnloadLibraries();
        }

        private static void CurrentDomainDomainUnload(object sender, EventArgs e)
        {
            UnloadLibraries();
        }

        #endregion Event Handlers
    }
}
