/*
 * Defines two serializable bus messages for scan statistics: one to start statistics work for a
 * scan and one to acknowledge its outcome. Both carry a ScanId and a StatisticsIdentifier.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class StatisticsAcknowledgementEvent : EventBusInternalMessage
{
    public required string ScanId { get; init; }
    public required string StatisticsIdentifier { get; init; }
    public required StatisticsEventType EventType { get; init; }
    public required bool IsSuccess { get; init; }
    /// <summary>
    /// Optional and may be null; only IsSuccess is required to report the outcome.
    /// </summary>
    public string ErrorMessage { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class TriggerStatisticsOrchestrationEvent : EventBusInternalMessage
{
    public required string ScanId { get; init; }
    public required jalridex.mdss.core.infrastructure.ScanType ScanType { get; init; }
    public required bool ShouldGenerateReport { get; init; }
    public required bool ShouldRefreshStats { get; init; }
    /// <summary>
    /// Defaults to 0 when not set; because it is init-only, a different count needs a new message.
    /// </summary>
    public int RetryCount { get; init; } = 0;
    public required string StatisticsIdentifier { get; init; }
}
