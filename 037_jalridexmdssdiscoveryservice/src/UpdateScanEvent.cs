/*
 * Serializable bus message, derived from the log message base, that sends a scan update; the
 * changes travel in the required Scan payload.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class UpdateScanEvent : EventBusInternalLogMessage
{
    public required UpdateScanDto Scan { get; set; }
}
