using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The get scan statistics event
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class GenerateScanStatisticsEvent : EventBusInternalMessage
{
    /// <summary>
    /// Id of the scan to update.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// Indicates whether the scan is orchestrated or not, and a reporter did fire, or we include third party DLPs.
    /// </summary>
    public required bool IsOrchestrated { get; set; }

    /// <summary>
    /// Indicates whether the daily statistics should be refreshed with the latest data
    /// </summary>
    public required bool ShouldRefreshDailyStats { get; set; }

    /// <summary>
    /// Identifies which scan type is generating the metrics or third party DLPs
    /// </summary>
    public required string StatisticsIdentifier { get; set; }
}
