using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ScheduledJob : IAuditable, IMultiTenant
{
    /// <summary>
    /// Key of the row; init-only so it never changes after creation.
    /// </summary>
    public required string Id { get; init; }

    public required string CallerServiceName { get; set; }

    public required string JobName { get; set; }

    public required string Payload { get; set; }

    public required string CallbackQueue { get; set; }

    /// <summary>
    /// New jobs start as PENDING unless the caller sets another status.
    /// </summary>
    public ScheduledJobStatus Status { get; set; } = ScheduledJobStatus.PENDING;

    public int RetryCount { get; set; } = 0;

    public int MaxRetries { get; set; }

    public int TtlSeconds { get; set; }

    public bool IsSingleton { get; set; } = false;

    public DateTime? TriggeredAt { get; set; }

    public DateTime? CompletedAt { get; set; }

    public string? ErrorMessage { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// Init-only so a job cannot be moved to another tenant after creation.
    /// </summary>
    public string? TenantId { get; init; }
}
