/*
 * Checks that HasConnectionSettingsChanged compares syslog settings by value. Identical TCP
 * settings count as unchanged. A different server address counts as changed, and so does a switch
 * from TCP to UDP with the same address and port.
 */
using jalridex.mdss.core.infrastructure;
using Xunit;

namespace jalridex.mdss.core.infrastructure.Tests;

public class ExternalLoggerConfigDtoExtensionsTests
{
    private static ExternalLoggerConfigDto Logger(ExternalLoggerConnectionSettingsDto settings) => new()
    {
        Id = "l1", IsEnabled = true, ConnectionSettings = settings
    };

    [Fact]
    public void ConnectionSettings_OfATcpSyslogLoggerOrItsTransport_AreSeenAsChanged()
    {
        var tcp = Logger(new SyslogTcpConnectionSettingsDto { ServerAddress = "10.0.0.1", Port = 514 });

        Assert.False(tcp.HasConnectionSettingsChanged(Logger(new SyslogTcpConnectionSettingsDto { ServerAddress = "10.0.0.1", Port = 514 })));
        Assert.True(tcp.HasConnectionSettingsChanged(Logger(new SyslogTcpConnectionSettingsDto { ServerAddress = "10.0.0.2", Port = 514 })));
        Assert.True(tcp.HasConnectionSettingsChanged(Logger(new SyslogUdpConnectionSettingsDto { ServerAddress = "10.0.0.1", Port = 514 })));
    }
}
