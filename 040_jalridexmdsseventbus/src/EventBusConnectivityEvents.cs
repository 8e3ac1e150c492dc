/*
 * Defines event-bus messages for retuning consumer settings, fetching or replacing the telemetry
 * configuration, and fetching a deployment identifier. The request and notification types derive
 * from EventBusInternalMessage, and the two response types derive from RpcResponse, each carrying
 * one optional value.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.optel;

namespace jalridex.mdss.eventbus;

public enum ReconfigureTargetService
{
    All = 0,
    ScanningService = 1,
    /// <summary>
    /// Scanning reuses value 1, so it compares equal to ScanningService.
    /// </summary>
    Scanning = ScanningService
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReconfigureEventBusEvent : EventBusInternalMessage
{
    public ushort? PrefetchCount { get; init; }
    public int? ConsumerMultiplier { get; init; }
    public int? RpcConsumerMultiplier { get; init; }
    /// <summary>
    /// This is a plain int rather than ReconfigureTargetService; when it is left unset, its default
    /// 0 equals All's value.
    /// </summary>
    public int TargetService { get; init; }   
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class GetTelemetryConfigRpcEvent : EventBusInternalMessage;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class GetTelemetryConfigRpcResponse : RpcResponse
{
    public TelemetryConfig? TelemetryConfig { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReconfigureTelemetryEvent : EventBusInternalMessage
{
    /// <summary>
    /// Because it is required, every initializer must supply a configuration.
    /// </summary>
    public required TelemetryConfig TelemetryConfig { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetDeploymentIdEvent : EventBusInternalMessage;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class GetDeploymentIdRpcResponse : RpcResponse
{
    public string? DeploymentId { get; init; }
}
