/*
 * Reply to the telemetry configuration request; TelemetryConfig is null unless the responder sets
 * it.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.optel;

namespace jalridex.mdss.discovery;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcResponse : RpcResponse
{
    public TelemetryConfig? TelemetryConfig { get; init; }
}
