/*
 * Bus message that starts statistics orchestration for one scan. It carries the scan type, flags
 * for generating a report and refreshing statistics, and a statistics identifier.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class TriggerStatisticsOrchestrationEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
    public required ScanType ScanType { get; set; }
    public required bool ShouldGenerateReport { get; set; }
    public required bool ShouldRefreshStats { get; set; }
    public required string StatisticsIdentifier { get; set; }
    /// <summary>
    /// The only optional field; it is zero when the sender sets no retry count.
    /// </summary>
    public int RetryCount { get; set; }
}
