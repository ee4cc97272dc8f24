/*
 * Checks that the generic provider runs in a separate host process and that Shutdown ends that
 * process. Running hosts are counted by scanning /proc for command lines that contain the host's
 * name. The test data and options come from the other provider test classes. Open returns a
 * connection that is already connected, so a second Connect reports AlreadyConnected.
 */
using System.IO;
using System.Linq;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using Xunit;

namespace UiPath.Terminal.Tests
{
    /// <summary>
    /// The generic provider through the host processes that TerminalConnection starts.
    /// </summary>
    public class HostProcessTests
    {
        private static readonly CommandOptions Options = EhllapiProviderTests.Options;

        /// <summary>
        /// Each /proc entry that has a cmdline file counts when its text contains the host name, so
        /// folders that are not processes are skipped.
        /// </summary>
        private static int RunningHosts() =>
            Directory.GetDirectories("/proc").Count(d => File.Exists(Path.Combine(d, "cmdline")) && SafeRead(Path.Combine(d, "cmdline")).Contains("UiPath.Terminal.Host"));

        private static string SafeRead(string path)
        {
            // A process can exit between the existence check and the read; the IOException then
            // becomes empty text, which counts as no match.
            try { return File.ReadAllText(path); } catch (IOException) { return string.Empty; }
        }

        [Fact]
        public void GenericProvider_RunsThroughTheHost_AndShutdownEndsIt()
        {
            var connection = BuiltInProviderTests.Open(EhllapiProviderTests.Data(false));
            // Exactly one host is expected, so any other host process on the machine makes this
            // fail.
            Assert.Equal(1, RunningHosts());
            Assert.Equal(TerminalResultCode.AlreadyConnected, connection.Connect(Options));

            Assert.Equal(TerminalResultCode.Success, connection.GetText(Options, out string text));
            Assert.Contains("CUSTOMER INQUIRY", text);
            Assert.Equal(TerminalResultCode.Success, connection.SetField(new TerminalField { LabeledBy = "Account:", FollowedBy = null }, "777", Options));
            connection.GetField(new TerminalField { LabeledBy = "Account:", FollowedBy = null }, Options, out string account);
            // The value comes back padded with spaces: "777" set into the field is read back as
            // six characters.
            Assert.Equal("777   ", account);
            Assert.Equal(TerminalResultCode.Success, connection.SendControlKey(ControlKey.Tab, Options));
            Assert.Equal(30, connection.GetScreen(Options).Cursor.Column);

            connection.Shutdown();
            Assert.False(connection.Connected);
            // Shutdown must both disconnect and end the host process, so the count drops back to
            // zero.
            Assert.Equal(0, RunningHosts());
        }

        [Fact]
        public void ProviderWithoutAClass_FailsToConnect_AndLeavesNoHost()
        {
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(new ConnectionData { ProviderType = TerminalProviderType.BlueZone, ConnectionType = ConnectionType.Address, Host = "127.0.0.1" }));
            // Start succeeds even for a provider that cannot be built; the failure only shows at
            // Connect.
            Assert.True(connection.Start(false, new CommandOptions(20000), false));

            Assert.Equal(TerminalResultCode.ErrorCreatingTerminalProxy, connection.Connect(Options));
            connection.Shutdown();
            Assert.Equal(0, RunningHosts());
        }
    }
}
