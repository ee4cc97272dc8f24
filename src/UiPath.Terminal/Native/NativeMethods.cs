using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UiPath.Terminal.Native
{
    /// <summary>
    /// The kernel32 calls NativeLoader makes.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetDllDirectory(int nBufferLength, StringBuilder lpPathName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string library);

        /// <summary>
        /// Frees one reference to the library; false once it can be freed no more.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool FreeLibrary(IntPtr hModule);
    }
}
