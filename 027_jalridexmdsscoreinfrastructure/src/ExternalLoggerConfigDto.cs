/*
 * Describes an external log sink: whether it is on, its kind, and connection settings for syslog
 * over UDP or TCP or for Kafka. JSON serialization writes a type discriminator, so the abstract
 * settings can be read back as the right subclass.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class ExternalLoggerConfigDto
{
    public string? Id { get; set; }
    public required bool IsEnabled { get; set; }
    public ExternalLoggerTypeDto LoggerType { get; set; }
    public ExternalLoggerConnectionSettingsDto? ConnectionSettings { get; set; }
}

[Serializable]
[JsonDerivedType(typeof(SyslogUdpConnectionSettingsDto), typeDiscriminator: "SyslogUdpConnectionSettingsDto")]
[JsonDerivedType(typeof(SyslogTcpConnectionSettingsDto), typeDiscriminator: "SyslogTcpConnectionSettingsDto")]
[JsonDerivedType(typeof(KafkaConnectionSettingsDto), typeDiscriminator: "KafkaConnectionSettingsDto")]
public abstract class ExternalLoggerConnectionSettingsDto
{
}

/// <summary>
/// Has the same fields as the TCP variant.
/// </summary>
[Serializable]
public sealed class SyslogUdpConnectionSettingsDto : ExternalLoggerConnectionSettingsDto
{
    public string? ServerAddress { get; set; }
    public int Port { get; set; }
    public SyslogFacilityDto Facility { get; set; }
    public SyslogOutputFormatDto Format { get; set; }
}

[Serializable]
public sealed class SyslogTcpConnectionSettingsDto : ExternalLoggerConnectionSettingsDto
{
    /// <summary>
    /// The TCP and UDP classes share no base beyond the abstract one, so change detection needs a
    /// separate overload for each.
    /// </summary>
    public string? ServerAddress { get; set; }
    public int Port { get; set; }
    public SyslogFacilityDto Facility { get; set; }
    public SyslogOutputFormatDto Format { get; set; }
}

[Serializable]
public sealed class KafkaConnectionSettingsDto : ExternalLoggerConnectionSettingsDto
{
    public string? ServerAddressWithPortList { get; set; }
    public string? Topic { get; set; }
    public string? Configuration { get; set; }
}
