/*
 * Bus message that pushes a new telemetry configuration, which is required and init-only, so it
 * stays fixed once the message is built.
 */
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class ReconfigureTelemetryEvent : EventBusInternalMessage
{
    public required TelemetryConfig TelemetryConfig { get; init; }
}
