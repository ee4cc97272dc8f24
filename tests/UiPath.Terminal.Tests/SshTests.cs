/*
 * Tests the built-in VT provider over SSH against a local sshd that the class fixture starts once
 * on a free port and kills on dispose. Each test builds its own ConnectionData for that port. The
 * tests run a remote command and read its output, connect to a listener that never answers to
 * check the timeout, and connect without credentials to check that authentication fails.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using Xunit;

namespace UiPath.Terminal.Tests
{
    /// <summary>
    /// xUnit creates one instance for the test class, so every SshTests test shares this sshd and
    /// its port.
    /// </summary>
    public sealed class SshdFixture : IDisposable
    {
        public int Port { get; } = TestHosts.FreePort();
        private readonly Process _sshd;

        public SshdFixture() => _sshd = TestHosts.StartSshd(Port);

        public void Dispose() => _sshd.Kill();
    }

    /// <summary>
    /// The built-in provider over SSH to a local sshd.
    /// </summary>
    public class SshTests : IClassFixture<SshdFixture>
    {
        private static readonly CommandOptions Options = new CommandOptions(15000);
        private readonly ConnectionData _data;

        /// <summary>
        /// xUnit constructs the test class for each test, so _data is fresh each time and the
        /// timeout test can change Port without affecting the others.
        /// </summary>
        public SshTests(SshdFixture sshd) => _data = new ConnectionData { ProviderType = TerminalProviderType.UiPathNew, ConnectionType = ConnectionType.Address, TerminalType = TerminalType.TerminalVT, ConnectionProtocol = TTermCommunicationType.SSH, Host = "127.0.0.1", Port = sshd.Port, ShowTerminal = false };

        [Fact]
        public void Connect_RunsACommandAndShowsItsOutput()
        {
            // The NetworkCredential with an empty user name only serves to turn the plain password
            // into a SecureString.
            var connection = BuiltInProviderTests.Open(_data, TestHosts.SshUser, new NetworkCredential("", TestHosts.SshPassword).SecurePassword);
            try
            {
                // "$" is the prompt of /bin/sh, the shell the test user is given.
                Assert.Equal(TerminalResultCode.Success, connection.WaitText(null, "$", true, Options));
                Assert.Equal(TerminalResultCode.Success, connection.SendKeys("echo $((6*7))", Options));
                Assert.Equal(TerminalResultCode.Success, connection.SendControlKey(ControlKey.Transmit, Options));

                // The remote shell expands $((6*7)), and the typed text never contains "42", so
                // this text only appears if the command really ran.
                Assert.Equal(TerminalResultCode.Success, connection.WaitText(null, "42", true, Options));

                // A negative timeout waits without limit, for output that comes later.
                connection.SendKeys("sleep 1; echo $((6*8))", Options);
                connection.SendControlKey(ControlKey.Transmit, Options);
                // The output "48" arrives about a second after the command is sent, so it tests
                // waiting beyond the first read.
                Assert.Equal(TerminalResultCode.Success, connection.WaitText(null, "48", true, new CommandOptions(-1)));
            }
            finally
            {
                // finally runs Shutdown even when an assertion fails, so the provider is not left
                // running.
                connection.Shutdown();
            }
        }

        [Fact]
        public void Connect_ToAHostThatDoesNotAnswer_TimesOutInTime()
        {
            // Port 0 takes any free port; the OS accepts the TCP connection but nothing ever
            // replies, so the SSH handshake stalls.
            var silentHost = new TcpListener(IPAddress.Loopback, 0);
            silentHost.Start();
            _data.Port = ((IPEndPoint)silentHost.LocalEndpoint).Port;
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(_data), TestHosts.SshUser, new NetworkCredential("", TestHosts.SshPassword).SecurePassword);
            Assert.True(connection.Start(false, Options, false));

            var watch = Stopwatch.StartNew();
            Assert.Equal(TerminalResultCode.Timeout, connection.Connect(new CommandOptions(1000)));
            // The connect timeout is 1000 ms; the 10 s limit allows for slow machines but still
            // catches a connect that ignores the timeout.
            Assert.True(watch.ElapsedMilliseconds < 10000, watch.ElapsedMilliseconds + " ms");
            connection.Shutdown();
            silentHost.Stop();
        }

        [Fact]
        public void Connect_WithoutCredentials_FailsAuthentication()
        {
            // No user or password is passed, so the server must reject the login.
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(_data));
            Assert.True(connection.Start(false, Options, false));

            Assert.Equal(TerminalResultCode.SshAuthenticationFailed, connection.Connect(Options));
            connection.Shutdown();
        }
    }
}
