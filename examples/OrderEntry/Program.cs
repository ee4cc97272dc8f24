// The example: the workflow host's part. It starts the terminal host replacement, then runs a
// workflow whose TerminalSession (the built-in provider over TELNET) types an order into the form,
// presses Enter, reads the screen that comes back and prints it.
using System;
using System.Activities;
using System.Activities.Statements;
using System.Diagnostics;
using System.IO;
using UiPath.Terminal.Activities;
using UiPath.Terminal.Advanced.Activities;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;

namespace OrderEntry
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // With no argument the example uses port 2323; a first argument that is not a whole
            // number makes int.Parse throw before anything starts.
            int port = args.Length > 0 ? int.Parse(args[0]) : 2323;
            var folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            // VtHost.exe is looked for next to this program and run under mono with the port as
            // its argument; standard output is redirected so that the next line can read from it.
            using (var host = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(folder, "VtHost.exe")}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Blocks until the host writes its first line, whatever it says, so the workflow
                // does not connect before the host has started.
                host.StandardOutput.ReadLine();
                try
                {
                    // ShowTerminal is false, so the session runs with no visible terminal window.
                    var connection = ConnectionStringHelper.Serialize(new ConnectionData
                    {
                        ProviderType = TerminalProviderType.UiPathNew,
                        ConnectionType = ConnectionType.Address,
                        TerminalType = TerminalType.TerminalVT,
                        ConnectionProtocol = TTermCommunicationType.TELNET,
                        Host = "127.0.0.1",
                        Port = port,
                        ShowTerminal = false
                    });
                    var screen = new Variable<string>("screen");
                    var session = new TerminalSession { ConnectionString = connection };
                    // The cast relies on TerminalSession's default body being a Sequence; with any
                    // other handler it throws InvalidCastException.
                    var body = (Sequence)session.Body.Handler;
                    // The variable is declared on the body so that both TerminalGetText and
                    // WriteLine below bind to it.
                    body.Variables.Add(screen);
                    // Waits for the form's prompt before typing, so the keys are not sent to an
                    // earlier screen.
                    body.Activities.Add(new TerminalWaitScreenText { Text = "ENTER=Submit" });
                    body.Activities.Add(new TerminalSendKeys { Keys = "ADA LOVELACE" });
                    // Tab moves from the name field to the quantity field.
                    body.Activities.Add(new TerminalSendControlKey { Key = ControlKey.Tab });
                    body.Activities.Add(new TerminalSendKeys { Keys = "12" });
                    body.Activities.Add(new TerminalSendControlKey { Key = ControlKey.Transmit });
                    // The screen is read only once the confirmation text has appeared.
                    body.Activities.Add(new TerminalWaitScreenText { Text = "ORDER ACCEPTED" });
                    body.Activities.Add(new TerminalGetText { Text = screen });
                    body.Activities.Add(new WriteLine { Text = new InArgument<string>(screen) });

                    WorkflowInvoker.Invoke(session);
                }
                finally
                {
                    // The host is killed even when the workflow throws, so it never outlives the
                    // example.
                    host.Kill();
                }
            }
        }
    }
}
