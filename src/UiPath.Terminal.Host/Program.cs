/*
 * Entry point that writes one trace entry, then passes the command-line arguments unchanged to
 * HostLauncher.Launch.
 */
using System;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Host.Common;

namespace UiPath.Terminal.Host
{
    static class Program
    {
        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main(params string[] args)
        {
            Log.Instance.Trace("UiPath.Terminal.Host");
            HostLauncher.Launch(args);
        }
    }
}
