/*
 * Syslog message format; only RFC 5424 is defined.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SyslogOutputFormat
{
    RFC5424,
}
