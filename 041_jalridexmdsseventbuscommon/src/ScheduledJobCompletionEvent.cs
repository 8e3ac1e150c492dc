using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ScheduledJobCompletionEvent : EventBusInternalMessage
{
    /// <summary>
    /// Unique identifier of the completed job.
    /// </summary>
    public required string JobId { get; set; }

    /// <summary>
    /// True when the job completed successfully; otherwise false.
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Error information for a failed job execution.
    /// </summary>
    public string? ErrorMessage { get; set; }
}
