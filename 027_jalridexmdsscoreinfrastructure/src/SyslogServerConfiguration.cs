namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// SyslogServerConfiguration
/// </summary>
public class SyslogServerConfiguration
{
    public string? SyslogServer { get; set; }
    /// <summary>
    /// Port is kept as text; nothing here parses or range-checks it.
    /// </summary>
    public string? Port { get; set; }
    public string? Framework { get; set; }
}

/// <summary>
/// enum for framework
/// </summary>
public enum SyslogServerFramework
{
    RFC_5424,
    RFC_5425,
    RFC_5426,
    RFC_6587,
    RFC_6587_LF
};
