/*
 * RPC reply with the telemetry configuration, which is init-only, set when the response is built,
 * and may be null.
 */
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcResponse : RpcResponse
{
    public TelemetryConfig? TelemetryConfig { get; init; }
}
