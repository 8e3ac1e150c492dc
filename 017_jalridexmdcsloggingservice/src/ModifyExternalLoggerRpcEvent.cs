/*
 * Defines the request for changing an external logger: an operation type plus an optional config
 * with id, enabled flag, logger type and connection settings. Connection settings are polymorphic,
 * with an abstract base and three concrete shapes for Syslog UDP, Syslog TCP and Kafka. Attributes
 * on the base let System.Text.Json, through a type discriminator, and Newtonsoft.Json, through a
 * custom converter, both carry the concrete type so the receiver can rebuild the right subclass.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ModifyExternalLoggerRpcEvent : EventBusInternalMessage
{
    public ExternalLoggerOperationType OperationType { get; set; }

    public ExternalLoggerConfigRpcMessage? Config { get; set; }
}

[Serializable]
public sealed class ExternalLoggerConfigRpcMessage
{
    public string? Id { get; set; }

    public bool IsEnabled { get; set; }

    public ExternalLoggerType LoggerType { get; set; }

    /// <summary>
    /// LoggerType and the runtime subclass of ConnectionSettings are separate fields, and nothing
    /// in these types checks that they agree.
    /// </summary>
    public ExternalLoggerConnectionSettingsRpcMessage? ConnectionSettings { get; set; }
}

/// <summary>
/// Each discriminator value comes from nameof, so renaming a subclass changes what goes on the
/// wire, and messages that use the old name no longer map to it.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(SyslogUdpConnectionSettingsRpcMessage), nameof(SyslogUdpConnectionSettingsRpcMessage))]
[JsonDerivedType(typeof(SyslogTcpConnectionSettingsRpcMessage), nameof(SyslogTcpConnectionSettingsRpcMessage))]
[JsonDerivedType(typeof(KafkaConnectionSettingsRpcMessage), nameof(KafkaConnectionSettingsRpcMessage))]
[Newtonsoft.Json.JsonConverter(typeof(jalridex.mdcs.common.DerivedTypeNameJsonConverter))]
public abstract class ExternalLoggerConnectionSettingsRpcMessage;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class SyslogUdpConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
{
    public string? ServerAddress { get; set; }

    public int Port { get; set; }

    public SyslogFacility Facility { get; set; }

    public SyslogOutputFormat Format { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class SyslogTcpConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
{
    public string? ServerAddress { get; set; }

    public int Port { get; set; }

    public SyslogFacility Facility { get; set; }

    public SyslogOutputFormat Format { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class KafkaConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
{
    public string? ServerAddressWithPortList { get; set; }

    /// <summary>
    /// Topic is init-only, unlike its siblings, so it can be set only at construction, in an object
    /// initializer or by deserialization.
    /// </summary>
    public string? Topic { get; init; }

    public string? Configuration { get; set; }
}
