namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Why a scheduled job ended as failed; stored in front of its error message.
/// </summary>
internal static class ScheduledJobFailureReason
{
    public const string ExpiredWhileRunning = nameof(ExpiredWhileRunning);
}
