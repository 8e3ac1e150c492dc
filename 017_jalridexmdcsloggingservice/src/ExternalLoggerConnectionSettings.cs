/*
 * Declares the typed connection settings that are stored as JSON inside an external logger
 * configuration.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Has no members. It serves as the common base type for the polymorphic JSON converter.
/// </summary>
internal abstract class ExternalLoggerConnectionSettings;

internal sealed class SyslogUdpConnectionSettings : ExternalLoggerConnectionSettings
{
    /// <summary>
    /// Both syslog classes have the same required fields and differ only in type.
    /// </summary>
    public required string ServerAddress { get; init; }
    public required int Port { get; init; }
    public required SyslogOutputFormat Format { get; init; }
    public required SyslogFacility Facility { get; init; }
}

internal sealed class SyslogTcpConnectionSettings : ExternalLoggerConnectionSettings
{
    public required string ServerAddress { get; init; }
    public required int Port { get; init; }
    public required SyslogOutputFormat Format { get; init; }
    public required SyslogFacility Facility { get; init; }
}
