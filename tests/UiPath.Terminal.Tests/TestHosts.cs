/*
 * Starts the external processes the tests talk to and finds free loopback ports for them.
 * StartVtHost runs VtHost.exe under mono and returns once the host has printed a line. StartSshd
 * prepares a temp folder with a host key and a config file, creates the test user with its
 * password, then starts sshd in the foreground and polls until the port accepts connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UiPath.Terminal.Tests
{
    /// <summary>
    /// Starts the programs the tests talk to: the terminal host replacement (stubs/VtHost) and a
    /// local sshd with a test user.
    /// </summary>
    public static class TestHosts
    {
        public const string SshUser = "termtest";
        public const string SshPassword = "Term-test-1";

        /// <summary>
        /// VtHost.exe is looked for in the folder of the test assembly.
        /// </summary>
        public static string BinFolder => Path.GetDirectoryName(typeof(TestHosts).Assembly.Location);

        /// <summary>
        /// Port 0 lets the OS choose a free port; the listener is stopped so that the caller can
        /// bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process StartVtHost(int port)
        {
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(BinFolder, "VtHost.exe")}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the host writes its first line or its output ends; the line is only a
            // readiness signal and is discarded.
            process.StandardOutput.ReadLine();
            return process;
        }

        /// <summary>
        /// An sshd of Debian's openssh-server on 127.0.0.1 with its own host key and config, and a
        /// local user with a password (the tests run as root, as CI does).
        /// </summary>
        public static Process StartSshd(int port)
        {
            var folder = Path.Combine(Path.GetTempPath(), "terminal-tests-sshd");
            Directory.CreateDirectory(folder);
            // sshd expects this runtime directory to exist before it starts.
            Directory.CreateDirectory("/run/sshd");
            var key = Path.Combine(folder, "host_key");
            // The temp folder persists between runs, so the host key is generated once and reused.
            if (!File.Exists(key))
                Run("ssh-keygen", $"-q -t ed25519 -N \"\" -f {key}");
            // id succeeds when the user exists, so useradd only runs for a new user.
            Run("sh", $"-c \"id {SshUser} || useradd -m -s /bin/sh {SshUser}\"");
            Run("sh", $"-c \"echo {SshUser}:{SshPassword} | chpasswd\"");
            var config = Path.Combine(folder, "sshd_config");
            File.WriteAllText(config, $"ListenAddress 127.0.0.1\nPort {port}\nHostKey {key}\nPasswordAuthentication yes\nKbdInteractiveAuthentication no\nUsePAM yes\nPidFile {folder}/sshd.pid\n");
            // -D keeps sshd in the foreground, so the returned Process is sshd itself and Kill
            // stops it; -e sends its log to stderr.
            var process = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", $"-D -e -f {config}") { UseShellExecute = false });
            // Up to 100 tries 50 ms apart, about 5 s; the process is returned even if the port
            // never opens.
            for (int i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(50);
            return process;
        }

        private static bool Listening(int port)
        {
            try
            {
                // A successful TCP connect means sshd is accepting; the client is closed at once.
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void Run(string file, string arguments)
        {
            // Waits for the command to exit; the exit code is not checked.
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
                process.WaitForExit();
        }
    }
}
