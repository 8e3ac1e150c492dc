using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
///     DTO to be transmitted via the event bus to acknowledge statistics generation requests
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class StatisticsAcknowledgementEvent : EventBusInternalMessage
{
    /// <summary>
    /// Every member is init-only, so an acknowledgement cannot be changed after it is built.
    /// </summary>
    public required string ScanId { get; init; }

    public required string StatisticsIdentifier { get; init; }

    public required StatisticsEventType EventType { get; init; }

    /// <summary>
    /// ErrorMessage is optional, and nothing here ties it to IsSuccess being false.
    /// </summary>
    public required bool IsSuccess { get; init; }

    public string? ErrorMessage { get; init; }
}
