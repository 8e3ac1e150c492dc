using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Triggers statistics orchestration after some data has been edited and statistics needs to be generated
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class TriggerStatisticsOrchestrationEvent : EventBusInternalMessage
{
    /// <remarks>
    /// The orchestrator will reference all statistics from the last X days/weeks/hours where this scanId is with the exception of the hourly stats.
    /// On receiver side, this is mapped to the <see cref="Scan.ScanId"/>
    /// </remarks>
    public required string ScanId { get; set; }

    /// <remarks>
    /// On receiver side, this is mapped to the <see cref="Scan.ScanType"/>
    /// </remarks>
    public required ScanType ScanType { get; set; }

    /// <summary>
    /// Determines if an aggregated report needs to be generated
    /// </summary>
    public required bool ShouldGenerateReport { get; set; }

    /// <summary>
    /// Determines if this statistics request is coming from an operation (payment) that has been refreshed or from a task or something else
    /// </summary>
    public required bool ShouldRefreshStats { get; set; }

    /// <summary>
    /// String that can be used to identify the statistics
    /// </summary>
    public required string StatisticsIdentifier { get; set; }

    /// <inheritdoc cref="EventBusInternalMessage.RetryCount"/>
    public int RetryCount { get; set; }
}
