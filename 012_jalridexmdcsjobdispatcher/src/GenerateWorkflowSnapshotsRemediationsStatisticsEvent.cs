using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
///     DTO to be transmitted via the event bus indicating that new statistics that have to be generated immediately
///     specific to a scan
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GenerateWorkflowSnapshotsRemediationsStatisticsEvent : EventBusInternalMessage
{
    /// <summary>
    /// required, so the compiler rejects any initializer that leaves it unset.
    /// </summary>
    public required string ScanId { get; set; }
    /// <summary>
    /// Unlike GenerateScanStatisticsEvent, this message has no ShouldRefreshDailyStats flag.
    /// </summary>
    public required bool IsOrchestrated { get; set; }

    public required string StatisticsIdentifier { get; set; }
}
