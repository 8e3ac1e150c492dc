using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Values match ScheduledJobStatus for the final states.
/// </summary>
public enum JobCompletionStatus
{
    Completed = 2,
    Failed = 3
}

/// <summary>
/// Sent to the caller's callback queue once a scheduled job it queued has completed.
/// </summary>
[Serializable]
public sealed class JobCompletedCallbackEvent : EventBusInternalMessage
{
    public required string OriginalJobId { get; set; }
    public string CallerServiceName { get; set; }
    public string JobName { get; set; }
    public string Payload { get; set; }
    public JobCompletionStatus Status { get; set; }
    public string? ErrorMessage { get; set; }
}
