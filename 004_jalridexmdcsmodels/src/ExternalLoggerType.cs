namespace jalridex.mdcs.models;

/// <summary>
/// External logger kinds; UdpSyslog is the only one defined.
/// </summary>
public enum ExternalLoggerType
{
    UdpSyslog
}
