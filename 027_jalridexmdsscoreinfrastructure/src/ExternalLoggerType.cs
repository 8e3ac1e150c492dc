/*
 * Transport used to send logs to an external logger.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ExternalLoggerType
{
    UdpSyslog,
    Kafka,
    TcpSyslog,
    TcpSyslogWithTls,
}
