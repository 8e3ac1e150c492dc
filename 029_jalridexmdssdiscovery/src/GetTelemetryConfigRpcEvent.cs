/*
 * RPC request for the telemetry configuration. It carries no payload beyond the base message.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcEvent : EventBusInternalMessage;
