/*
 * Broadcast message carrying a new telemetry configuration; RemediationsEvents builds its fanout
 * subscriber options.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.optel;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReconfigureTelemetryEvent : EventBusInternalMessage
{
    public required TelemetryConfig TelemetryConfig { get; init; }
}
