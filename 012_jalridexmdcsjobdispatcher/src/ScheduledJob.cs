using System.ComponentModel.DataAnnotations.Schema;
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

    public const int DefaultMaxAttempts = 3;

    public string CallerServiceName { get; set; }

    public required string JobName { get; set; }

    public required string Payload { get; set; }

    public string CallbackQueue { get; set; }

    /// <summary>
    /// New jobs start as PENDING unless the caller sets another status.
    /// </summary>
    public ScheduledJobStatus Status { get; set; } = ScheduledJobStatus.Pending;

    public int RetryCount { get; set; } = 0;

    public int MaxRetries { get; set; }

    public int TtlSeconds { get; set; }

    public bool IsSingleton { get; set; } = false;

    public DateTime? TriggeredAt { get; set; }

    public DateTime? CompletedAt { get; set; }

    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Set once the success callback of the job has been published, so it is published only once.
    /// </summary>
    public bool CompletionTriggered { get; set; }

    [NotMapped]
    public DateTime? StartedAt { get => TriggeredAt; set => TriggeredAt = value; }

    /// <summary>
    /// The TTL under its other name; null when the job has no timeout (TtlSeconds 0).
    /// </summary>
    [NotMapped]
    public int? TimeoutSeconds { get => TtlSeconds > 0 ? TtlSeconds : null; set => TtlSeconds = value ?? 0; }

    /// <summary>
    /// A queued job is due as soon as it is queued.
    /// </summary>
    [NotMapped]
    public DateTime? NextRunAt { get => CreatedAt; set => CreatedAt = value; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// Init-only so a job cannot be moved to another tenant after creation.
    /// </summary>
    public string? TenantId { get; init; }
}
