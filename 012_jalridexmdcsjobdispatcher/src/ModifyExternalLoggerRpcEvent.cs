/*
 * Carries an RPC request to change an external logger: an operation type plus a config whose
 * connection settings are polymorphic and are serialized with a type discriminator.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ModifyExternalLoggerRpcEvent : EventBusInternalMessage
{
    public ExternalLoggerOperationType OperationType { get; set; }

    public ExternalLoggerConfigRpcMessage Config { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ExternalLoggerConfigRpcMessage
{
    public string Id { get; set; } = null!;
    public bool IsEnabled { get; set; }
    public ExternalLoggerType LoggerType { get; set; }
    public ExternalLoggerConnectionSettingsRpcMessage ConnectionSettings { get; set; } = null!;
}

/// <summary>
/// Each JsonDerivedType registers one subclass, using its own class name as the discriminator, so
/// ConnectionSettings of one of these three types round-trips through JSON; a subclass not listed
/// here cannot be serialized through the base type.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[JsonDerivedType(typeof(SyslogUdpConnectionSettingsRpcMessage), nameof(SyslogUdpConnectionSettingsRpcMessage))]
[JsonDerivedType(typeof(SyslogTcpConnectionSettingsRpcMessage), nameof(SyslogTcpConnectionSettingsRpcMessage))]
[JsonDerivedType(typeof(KafkaConnectionSettingsRpcMessage), nameof(KafkaConnectionSettingsRpcMessage))]
public abstract class ExternalLoggerConnectionSettingsRpcMessage;
