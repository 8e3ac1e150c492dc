using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
///     DTO to be transmitted via the event bus indicating that new statistics that have to be generated immediately
///     specific to a scan
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class GenerateScanStatisticsEvent : EventBusInternalMessage
{
    /// <summary>
    /// required forces every object initializer to set this property; omitting it is a compile
    /// error.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// required, so a creator must state this value explicitly rather than fall back to the default
    /// false.
    /// </summary>
    public required bool IsOrchestrated { get; set; }

    public required bool ShouldRefreshDailyStats { get; set; }

    /// <summary>
    /// This identifier is also carried by StatisticsAcknowledgementEvent.
    /// </summary>
    public required string StatisticsIdentifier { get; set; }
}
