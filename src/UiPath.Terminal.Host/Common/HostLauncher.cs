/*
 * Runs the host process. It first makes assemblies resolvable from the folders passed as
 * arguments. It then serves ITerminalService over a named pipe whose name comes from this
 * process's id, and holds an owned mutex named from the same id while a Windows Forms message loop
 * runs. When the loop returns, the pipe server's token is cancelled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using UiPath.CoreIpc;
using UiPath.CoreIpc.NamedPipe;
using UiPath.Terminal.Helpers;
using UiPath.Terminal.Service;

namespace UiPath.Terminal.Host.Common
{
    /// <summary>
    /// Runs the host process: serves ITerminalService for the TerminalConnection that started it,
    /// until TerminalServiceImpl.Shutdown ends the message loop.
    /// </summary>
    public static class HostLauncher
    {
        public static void Launch(string[] args)
        {
            // The client passes the folders of its loaded assemblies, each in quotes.
            var folders = args.Select(a => a.Trim('"')).Where(Directory.Exists).ToArray();
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                // Looks for the requested simple name plus ".dll" in each folder, in argument
                // order, and loads the first that exists; returning null leaves the load to fail
                // as it would without this handler.
                var file = folders.Select(f => Path.Combine(f, new AssemblyName(e.Name).Name + ".dll")).FirstOrDefault(File.Exists);
                return file == null ? null : Assembly.LoadFrom(file);
            };

            int processId = Process.GetCurrentProcess().Id;
            var services = new ServiceCollection()
                .AddLogging(b => b.AddTraceSource(new SourceSwitch("", "All")))
                .AddIpc()
                .BuildServiceProvider();
            using (var stop = new CancellationTokenSource())
            {
                // RunAsync is not awaited: the pipe server keeps running alongside the message
                // loop until the token is cancelled below.
                new NamedPipeServiceBuilder<ITerminalService>(ServiceConfig.GetServiceHostEndpointName(processId), services)
                    .ServiceInstance(new HostTerminalService())
                    .RunAsync(stop.Token);
                // The mutex is created already owned and is held exactly as long as
                // Application.Run lasts.
                using (new Mutex(true, ServiceConfig.GetSyncMutexName(processId)))
                {
                    Log.Instance.Trace("UiPath.Terminal.Host serving {0}", ServiceConfig.GetServiceHostEndpointName(processId));
                    Application.Run();
                }
                stop.Cancel();
            }
        }
    }
}
