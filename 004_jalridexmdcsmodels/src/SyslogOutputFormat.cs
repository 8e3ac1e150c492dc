namespace jalridex.mdcs.models;

/// <summary>
/// Syslog message formats; RFC5424 is the only one defined.
/// </summary>
public enum SyslogOutputFormat
{
    RFC5424,
}
