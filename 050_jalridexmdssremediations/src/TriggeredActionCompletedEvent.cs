using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Reports the outcome of a triggered action, with the retry count for retry decisions.
/// </summary>
[Serializable]
public sealed class TriggeredActionCompletedEvent : EventBusInternalMessage
{
    public required string ObjectId { get; set; }
    public required ObjectTriggeredActionType Action { get; set; }

    /// <remarks>
    /// Uses the Json string due to inconsistencies between the Json parsers in the MDSS services.
    /// </remarks>
    public required string Metadata { get; set; }
    /// <summary>
    /// Number of attempts made so far for this action.
    /// </summary>
    public required int RetryCount { get; set; }
    public required RemediationError RemediationError { get; set; }
    public required RemediationResult Result { get; set; }
}
