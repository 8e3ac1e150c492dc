/*
 * Event that pushes a new, required telemetry configuration to its subscribers.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using jalridex.optel;

namespace jalridex.mdss.discovery;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReconfigureTelemetryEvent : EventBusInternalMessage
{
    public required TelemetryConfig TelemetryConfig { get; init; }
}
