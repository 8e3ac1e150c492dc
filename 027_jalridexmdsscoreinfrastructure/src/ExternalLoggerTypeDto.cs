/*
 * Serializable counterpart of ExternalLoggerType; same order, so values match by number.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public enum ExternalLoggerTypeDto
{
    SyslogUdp,
    Kafka,
    TcpSyslog,
    TcpSyslogWithTls,
}
