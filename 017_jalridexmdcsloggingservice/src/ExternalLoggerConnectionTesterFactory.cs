/*
 * Picks a connection tester from an external logger's type. For the syslog types it reads the
 * logger's JSON connection settings to get a server address and port, Kafka gets a tester built
 * with no settings, and any other type throws.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <inheritdoc/>
internal sealed class ExternalLoggerConnectionTesterFactory : IExternalLoggerConnectionTesterFactory
{
    /// <inheritdoc/>
    public IExternalLoggerConnectionTester CreateConnectionTester(ExternalLogger externalLogger)
    {
        switch (externalLogger.LoggerType)
        {
            case ExternalLoggerType.UdpSyslog:
                var currentSyslogUdpConnectionSettings = JsonParser<SyslogUdpConnectionSettings>.Deserialize(externalLogger.ConnectionSettings.RootElement);
                return new UdpSyslogConnectionTester(currentSyslogUdpConnectionSettings.ServerAddress, currentSyslogUdpConnectionSettings.Port);
            case ExternalLoggerType.Kafka:
                return new KafkaConnectionTester();
            case ExternalLoggerType.TcpSyslog:
            // Plain TCP and TLS syslog fall through to the same settings type and the same tester,
            // so this factory does not tell them apart.
            case ExternalLoggerType.TcpSyslogWithTls:
                var currentSyslogTcpConnectionSettings = JsonParser<SyslogTcpConnectionSettings>.Deserialize(externalLogger.ConnectionSettings.RootElement);
                return new TcpSyslogConnectionTester(currentSyslogTcpConnectionSettings.ServerAddress, currentSyslogTcpConnectionSettings.Port);
            default:
                // The exception names the externalLogger parameter, and its message carries the
                // unrecognised type value.
                throw new ArgumentOutOfRangeException(nameof(externalLogger), $"Unsupported LoggerType: {externalLogger.LoggerType}");
        }
    }
}
