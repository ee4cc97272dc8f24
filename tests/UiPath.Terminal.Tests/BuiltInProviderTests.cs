/*
 * Tests the built-in VT provider through TerminalConnection against one VtHost process per test
 * class. xUnit builds a new class instance for every test, so each test opens its own connection,
 * waits for the form and shuts the connection in Dispose. VtHost clears the form for each new
 * connection, so text typed in one test is not seen by the next. Rows and columns are 1-based on a
 * 24 by 80 screen.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using Xunit;

namespace UiPath.Terminal.Tests
{
    public sealed class VtHostFixture : IDisposable
    {
        public int Port { get; } = TestHosts.FreePort();
        private readonly Process _host;

        /// <summary>
        /// The host process is started when xUnit creates the fixture and killed once the class's
        /// tests are done.
        /// </summary>
        public VtHostFixture() => _host = TestHosts.StartVtHost(Port);

        public void Dispose() => _host.Kill();
    }

    /// <summary>
    /// The built-in provider (UiPathNew) in-process, over TELNET to the terminal host replacement.
    /// </summary>
    public class BuiltInProviderTests : IClassFixture<VtHostFixture>, IDisposable
    {
        private static readonly CommandOptions Options = new CommandOptions(10000);
        private readonly TerminalConnection _connection;

        public BuiltInProviderTests(VtHostFixture host)
        {
            _connection = Open(Data(host.Port));
            // The status line is the last thing the host draws on the form and the whole screen is
            // flushed at once, so seeing it means the form has fully arrived.
            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(null, "ENTER=Submit", true, Options));
        }

        private static ConnectionData Data(int port) => new ConnectionData { ProviderType = TerminalProviderType.UiPathNew, ConnectionType = ConnectionType.Address, TerminalType = TerminalType.TerminalVT, ConnectionProtocol = TTermCommunicationType.TELNET, Host = "127.0.0.1", Port = port, ShowTerminal = false };

        /// <summary>
        /// The EHLLAPI tests use this too. Start gets true as its first argument here, whereas the
        /// tests that call Connect themselves pass false.
        /// </summary>
        internal static TerminalConnection Open(ConnectionData data, string user = null, SecureString password = null)
        {
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(data), user, password);
            Assert.True(connection.Start(true, new CommandOptions(10000), false));
            Assert.True(connection.WaitConnected(5000));
            return connection;
        }

        public void Dispose() => _connection.Shutdown();

        [Fact]
        public void GetText_ShowsTheForm()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.GetText(Options, out string text));

            // Row 0 is the title, row 2 starts with the Name label drawn at column 2, and row 23
            // is the status line. The cursor rests at 3,12, the start of the Name field.
            var rows = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("ORDER ENTRY", rows[0].Trim());
            Assert.StartsWith(" Name:", rows[2]);
            Assert.StartsWith("TAB=Next field", rows[23]);
            var cursor = _connection.GetScreen(Options).Cursor;
            Assert.Equal((3, 12), (cursor.Row, cursor.Column));
        }

        [Fact]
        public void GetTextAtPosition_And_GetScreenArea_ReturnTheCells()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.GetTextAtPosition(new TerminalField { RowStart = 1, ColStart = 30 }, 11, Options, out string title));
            Assert.Equal("ORDER ENTRY", title);

            Assert.Equal(TerminalResultCode.Success, _connection.GetScreenArea(new TerminalField { RowStart = 3, ColStart = 2, RowEnd = 4, ColEnd = 10 }, Options, out string area));
            Assert.Equal("Name:    " + Environment.NewLine + "Quantity:", area);

            // Row 25 lies below the 24-row screen.
            Assert.Equal(TerminalResultCode.InvalidCoordinates, _connection.GetTextAtPosition(new TerminalField { RowStart = 25, ColStart = 1 }, 5, Options, out _));

            // A null length reads to the end of the row. 'TAB=Next field  ' fills columns 1 to 16,
            // so from column 17 the 64 cells up to column 80 hold 'ENTER=Submit' and padding.
            Assert.Equal(TerminalResultCode.Success, _connection.GetTextAtPosition(new TerminalField { RowStart = 24, ColStart = 17 }, null, Options, out string rest));
            Assert.Equal("ENTER=Submit".PadRight(64), rest);
            // The area is rejected as a whole because it reaches row 26, even though it starts on
            // the screen.
            Assert.Equal(TerminalResultCode.InvalidCoordinates, _connection.GetScreenArea(new TerminalField { RowStart = 24, ColStart = 1, RowEnd = 26, ColEnd = 5 }, Options, out _));
        }

        [Fact]
        public void SendKeys_TypesIntoTheField_AndGetFieldReadsItByLabel()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.SendKeys("ALICE", Options));
            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(new TerminalField { RowStart = 3, ColStart = 12, LabeledBy = null, FollowedBy = null }, "ALICE", true, Options));

            Assert.Equal(TerminalResultCode.Success, _connection.GetField(new TerminalField { LabeledBy = "Name:", FollowedBy = null }, Options, out string name));
            Assert.Equal("ALICE", name.Trim());
            // An unknown label gives FieldNotFound, not an empty string.
            Assert.Equal(TerminalResultCode.FieldNotFound, _connection.GetField(new TerminalField { LabeledBy = "Nothing:", FollowedBy = null }, Options, out _));
        }

        [Fact]
        public void SendControlKey_Transmit_BringsTheComputedScreen()
        {
            // The typed keys put BOB into Name; Tab goes to Quantity, where 3 is typed. Transmit
            // submits, and the host's total is 3 × 4.50 = 13.50.
            _connection.SendKeys("BOB", Options);
            _connection.SendControlKey(ControlKey.Tab, Options);
            _connection.SendKeys("3", Options);

            Assert.Equal(TerminalResultCode.Success, _connection.SendControlKey(ControlKey.Transmit, Options));

            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(null, "ORDER ACCEPTED", true, Options));
            _connection.GetText(Options, out string text);
            Assert.Contains("Customer: BOB", text);
            Assert.Contains("Total: 13.50", text);
        }

        [Fact]
        public void WaitText_MatchesCaseAndWildcards_AndTimesOut()
        {
            // The third argument turns on case sensitivity. With it off, lower case matches the
            // title, and ? and * act as wildcards.
            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(null, "order entry", false, Options));
            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(null, "ORD?R*Submit", true, Options));
            // With case sensitivity on, the lower-case text never appears, so the wait ends in
            // Timeout after its one-second limit.
            Assert.Equal(TerminalResultCode.Timeout, _connection.WaitText(null, "order entry", true, new CommandOptions(1000)));
        }

        [Fact]
        public void Connect_WhenTheHostComesUp_AndGetScreen_BeforeItsFirstScreen()
        {
            int port = TestHosts.FreePort();
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(Data(port)));
            // Nothing listens on this port yet, so Connect reports InvalidConnectionData.
            Assert.True(connection.Start(false, Options, false));
            Assert.Equal(TerminalResultCode.InvalidConnectionData, connection.Connect(Options));

            // A host that accepts the connection but has sent no screen yet.
            var silentHost = new TcpListener(IPAddress.Loopback, port);
            silentHost.Start();
            try
            {
                // The listener's backlog completes the TCP connection even though nothing accepts
                // it. Connect therefore succeeds, but no screen has arrived, so GetScreen gives
                // null.
                Assert.Equal(TerminalResultCode.Success, connection.Connect(Options));
                Assert.Null(connection.GetScreen(Options));
            }
            finally
            {
                connection.Shutdown();
                silentHost.Stop();
            }
        }

        [Fact]
        public void MoveCursor_MovesTheCursorSeenInGetScreen()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.MoveCursor(4, 14, Options));

            var cursor = _connection.GetScreen(Options).Cursor;
            Assert.Equal((4, 14), (cursor.Row, cursor.Column));
            // Rows are 1-based, so row 0 fails.
            Assert.Equal(TerminalResultCode.ErrorMoveCursor, _connection.MoveCursor(0, 1, Options));
        }

        [Fact]
        public void GetColorAtPosition_ReturnsTheFieldColour()
        {
            // The fields are drawn with SGR 36 (cyan) and 33 (yellow) plus underline, and their
            // foreground colour is what comes back.
            Assert.Equal(TerminalResultCode.Success, _connection.GetColorAtPosition(3, 12, Options, out System.Drawing.Color name));
            Assert.Equal(System.Drawing.Color.Cyan, name);
            Assert.Equal(TerminalResultCode.Success, _connection.GetColorAtPosition(4, 12, Options, out System.Drawing.Color quantity));
            Assert.Equal(System.Drawing.Color.Yellow, quantity);
        }

        [Fact]
        public void Shutdown_Disconnects()
        {
            // Dispose calls Shutdown again after this test, so a second Shutdown on the same
            // connection must not throw.
            _connection.Shutdown();

            Assert.False(_connection.Connected);
            Assert.Equal(TerminalResultCode.ServiceNotConnected, _connection.GetText(Options, out _));
        }
    }
}
