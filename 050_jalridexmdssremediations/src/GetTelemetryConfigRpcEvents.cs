/*
 * Request and reply for fetching the telemetry configuration. The request has no fields beyond its
 * base message, and the reply's TelemetryConfig is null unless set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.optel;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcEvent : EventBusInternalMessage;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcResponse : RpcResponse
{
    public TelemetryConfig TelemetryConfig { get; init; }
}
