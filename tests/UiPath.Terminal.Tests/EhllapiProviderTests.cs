/*
 * Drives the Generic provider through TerminalConnection against the EHLLAPI library, whose screen
 * comes from the file that Data writes. Every test opens a fresh connection in the constructor and
 * shuts it in Dispose, so values set in one test are gone when the next connects. ActivityTests
 * calls Data too and shares this collection, since both classes use the same library and screen
 * file.
 */
using System;
using System.IO;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using Xunit;

namespace UiPath.Terminal.Tests
{
    /// <summary>
    /// The generic EHLLAPI provider, in-process, over the EHLLAPI stand-in library and a screen file.
    /// The library has one presentation space a process, so the classes that use it in-process run
    /// one after the other.
    /// </summary>
    [Collection(nameof(EhllapiProviderTests))]
    public class EhllapiProviderTests : IDisposable
    {
        internal static readonly CommandOptions Options = new CommandOptions(10000);
        private readonly TerminalConnection _connection;

        public EhllapiProviderTests() => _connection = BuiltInProviderTests.Open(Data(true));

        /// <summary>
        /// The library loads its presentation space from this file on every connect.
        /// </summary>
        internal static ConnectionData Data(bool inProcess)
        {
            // The file sits beside the test binaries and is rewritten on every call. The first
            // four lines are the screen text, and the field lines describe the fields the tests
            // read and set.
            var screen = Path.Combine(TestHosts.BinFolder, "screen.txt");
            File.WriteAllLines(screen, new[]
            {
                "                             CUSTOMER INQUIRY",
                "",
                " Account:            Branch:",
                " Status: ACTIVE",
                "field 1 30 16 P 14",
                "field 3 2 8 P 7",
                "field 3 12 6 U 4",
                "field 3 22 7 P 7",
                "field 3 30 4 U 1",
                "field 4 2 14 P 7",
            });
            // The variable is set for the whole process, so the in-process library sees it.
            Environment.SetEnvironmentVariable("EHLLAPI_SCREEN_FILE", screen);
            return new ConnectionData { ProviderType = TerminalProviderType.Generic, ConnectionType = ConnectionType.LowLevel, EhllDll = Path.Combine(TestHosts.BinFolder, "libehllapi.so"), InProcessMode = inProcess };
        }

        public void Dispose() => _connection.Shutdown();

        private static TerminalField At(int row, int column) => new TerminalField { RowStart = row, ColStart = column, LabeledBy = null, FollowedBy = null };

        [Fact]
        public void GetText_ShowsTheScreen()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.GetText(Options, out string text));

            var rows = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("CUSTOMER INQUIRY", rows[0].Trim());
            Assert.StartsWith(" Status: ACTIVE", rows[3]);
        }

        [Fact]
        public void GetField_ByLabel_ReadsTheField()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.GetField(new TerminalField { LabeledBy = "Branch:", FollowedBy = null }, Options, out string text));
            // The field at 3,30 is four cells wide and empty, so four spaces come back. FollowedBy
            // finds the field that the 'Branch:' label follows.
            Assert.Equal("    ", text);
            Assert.Equal(TerminalResultCode.Success, _connection.GetField(new TerminalField { LabeledBy = null, FollowedBy = "Branch:" }, Options, out _));
        }

        [Fact]
        public void SetField_ByLabel_And_AtPosition_AreReadBack()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.SetField(new TerminalField { LabeledBy = "Account:", FollowedBy = null }, "123456", Options));
            Assert.Equal(TerminalResultCode.Success, _connection.SetField(At(3, 30), "NY", Options));

            _connection.GetField(new TerminalField { LabeledBy = "Account:", FollowedBy = null }, Options, out string account);
            _connection.GetTextAtPosition(At(3, 30), 4, Options, out string branch);
            Assert.Equal("123456", account);
            Assert.Equal("NY  ", branch);
            // 'NY' lands in the four-cell field and reads back as 'NY  '. The field at 1,30 is
            // marked P like the labels and takes no input, so setting it reports FieldNotFound.
            Assert.Equal(TerminalResultCode.FieldNotFound, _connection.SetField(At(1, 30), "X", Options));
        }

        [Fact]
        public void SendKeys_And_SendControlKey_TypeAndMoveBetweenFields()
        {
            // '42' is typed at 3,12 in the Account field. Tab jumps to the next field that takes
            // input, 3,30, where 'LA' goes, leaving the cursor at 3,32. Ctrl_A is refused.
            Assert.Equal(TerminalResultCode.Success, _connection.MoveCursor(3, 12, Options));
            Assert.Equal(TerminalResultCode.Success, _connection.SendKeys("42", Options));
            Assert.Equal(TerminalResultCode.Success, _connection.SendControlKey(ControlKey.Tab, Options));
            Assert.Equal(TerminalResultCode.Success, _connection.SendKeys("LA", Options));
            Assert.Equal(TerminalResultCode.InvalidControlKey, _connection.SendControlKey(ControlKey.Ctrl_A, Options));

            _connection.GetTextAtPosition(At(3, 12), 22, Options, out string text);
            // The 22 cells from 3,12 span columns 12 to 33: '42' and eight blanks up to column 21,
            // 'Branch:' in columns 22 to 28, a blank, then 'LA  '.
            Assert.Equal("42        Branch: LA  ", text);
            var cursor = _connection.GetScreen(Options).Cursor;
            Assert.Equal((3, 32), (cursor.Row, cursor.Column));
        }

        [Fact]
        public void WaitText_FindsTextAndTimesOut()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.WaitText(null, "ACTIVE", true, Options));
            // At 4,10 the screen shows ACTIVE, so CLOSED never appears and the one-second wait
            // times out.
            Assert.Equal(TerminalResultCode.Timeout, _connection.WaitText(At(4, 10), "CLOSED", true, new CommandOptions(1000)));
        }

        [Fact]
        public void MoveCursor_And_GetColorAtPosition()
        {
            Assert.Equal(TerminalResultCode.Success, _connection.MoveCursor(4, 5, Options));
            var cursor = _connection.GetScreen(Options).Cursor;
            Assert.Equal((4, 5), (cursor.Row, cursor.Column));

            Assert.Equal(TerminalResultCode.Success, _connection.GetColorAtPosition(3, 12, Options, out System.Drawing.Color account));
            Assert.Equal(System.Drawing.Color.Red, account);
            _connection.GetColorAtPosition(1, 30, Options, out System.Drawing.Color title);
            Assert.Equal(System.Drawing.Color.Yellow, title);
        }

        [Fact]
        public void Shutdown_Disconnects()
        {
            _connection.Shutdown();

            Assert.False(_connection.Connected);
        }

        [Fact]
        public void Start_WithAMissingLibrary_FailsWithDllNotFound()
        {
            var data = Data(true);
            // The file is deleted first so that this path surely holds no library, even if an
            // earlier run left a copy.
            data.EhllDll = Path.Combine(TestHosts.BinFolder, "missing-ehllapi.so");
            File.Delete(data.EhllDll);
            var connection = new TerminalConnection(Helpers.ConnectionStringHelper.Serialize(data));
            // Start succeeds even with the library missing; the error only shows when Connect
            // runs.
            Assert.True(connection.Start(false, Options, false));

            Assert.Equal(TerminalResultCode.EhllDllNotFound, connection.Connect(Options));
            // Once the library is there, the next Connect succeeds: the earlier error is not reported again.
            File.Copy(Path.Combine(TestHosts.BinFolder, "libehllapi.so"), data.EhllDll);
            Assert.Equal(TerminalResultCode.Success, connection.Connect(Options));
            // This connection is not the one Dispose closes, so it is shut here.
            connection.Shutdown();
        }
    }
}
