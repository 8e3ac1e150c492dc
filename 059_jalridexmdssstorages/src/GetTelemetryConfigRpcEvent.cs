/*
 * Bus request for the telemetry configuration with no fields, so the type alone identifies the
 * request.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GetTelemetryConfigRpcEvent : EventBusInternalMessage
{
}
