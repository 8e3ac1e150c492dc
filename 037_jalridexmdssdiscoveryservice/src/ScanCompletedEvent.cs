/*
 * Serializable bus message that reports a finished scan, carrying the scan id and its scanning
 * state.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class ScanCompletedEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
    public required ScanningState ScanningState { get; set; }
}
