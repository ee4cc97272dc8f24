/*
 * Checks ConnectionStringHelper and TerminalConnection without any host. Connection strings must
 * round-trip, the deprecated provider and unstarted connections must fail as expected, and the
 * Generic provider's attribute must carry its description.
 */
using System;
using System.ComponentModel;
using UiPath.Terminal.Data;
using UiPath.Terminal.Enums;
using UiPath.Terminal.Helpers;
using Xunit;

namespace UiPath.Terminal.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ConnectionString_RoundTrips()
        {
            // The host holds both a double and a single quote. The serialized text must contain no
            // double quote and must still give the host back unchanged.
            var data = new ConnectionData { ProviderType = TerminalProviderType.Generic, Host = "host\"a'b", Port = 2323, EhllDll = "lib.so", InProcessMode = true };

            var text = ConnectionStringHelper.Serialize(data);
            var back = ConnectionStringHelper.Deserialize(text);

            Assert.DoesNotContain("\"", text);
            Assert.Equal(TerminalProviderType.Generic, back.ProviderType);
            Assert.Equal("host\"a'b", back.Host);
            Assert.Equal(2323, back.Port);
            Assert.Equal("lib.so", back.EhllDll);
            Assert.True(back.InProcessMode);
        }

        [Fact]
        public void ConnectionString_Malformed_Throws()
        {
            Assert.ThrowsAny<Exception>(() => ConnectionStringHelper.Deserialize("{'ProviderType':"));
        }

        [Fact]
        public void Start_DeprecatedProvider_ThrowsDeprecationMessage()
        {
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(new ConnectionData { ProviderType = TerminalProviderType.UiPath }));

            // GetBaseException reaches the innermost exception, which is where the deprecation
            // message is expected.
            var error = Assert.ThrowsAny<Exception>(() => connection.Start(true, new CommandOptions(5000), false));

            Assert.Equal("The UiPath CoreIp ActiveX dependencies provider is now deprecated. Use Wpf based UiPath Coreip dependencies", error.GetBaseException().Message);
        }

        [Fact]
        public void Operations_BeforeStart_ReportServiceNotConnected()
        {
            // This is a default ConnectionData that is never started. Data operations return
            // ServiceNotConnected and GetScreen gives null, but Connect throws instead of
            // returning a code.
            var connection = new TerminalConnection(ConnectionStringHelper.Serialize(new ConnectionData()));
            var options = new CommandOptions(1000);

            Assert.False(connection.Connected);
            Assert.Equal(TerminalResultCode.ServiceNotConnected, connection.GetText(options, out _));
            Assert.Equal(TerminalResultCode.ServiceNotConnected, connection.SendKeys("x", options));
            Assert.Null(connection.GetScreen(options));
            Assert.ThrowsAny<Exception>(() => connection.Connect(options));
        }

        [Fact]
        public void TerminalInfo_DescriptionComesFromResources()
        {
            // The description is read through DescriptionAttribute, so TerminalInfoAttribute must
            // derive from it.
            var info = (TerminalInfoAttribute)Attribute.GetCustomAttribute(typeof(TerminalProviderType).GetField(nameof(TerminalProviderType.Generic)), typeof(TerminalInfoAttribute));

            Assert.Equal(AllowedConnectionType.LowLevel, info.AllowedType);
            Assert.Equal("IBM i Access for Windows EHLLAPI 32-bit DLL", ((DescriptionAttribute)info).Description);
        }
    }
}
