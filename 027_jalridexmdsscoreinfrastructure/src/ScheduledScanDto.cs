/*
 * Describes a scheduled scan with its owner, storage, workflow, recurrence, timing and priority,
 * plus a helper that builds a log template naming it.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class ScheduledScanDto
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string StorageId { get; init; }
    public required string UserId { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime NextScanTime { get; init; }
    public DateTime? LastScanTime { get; init; }
    /// <summary>
    /// Most fields are init-only, but ScanPartition, AdditionalProperties and TenantId can still be
    /// set after construction.
    /// </summary>
    public string? ScanPartition { get; set; }
    public required string WorkflowId { get; init; }
    public required RecurrencePatternDto RecurrencePattern { get; init; }
    public MessagePriority Priority { get; init; }
    public string? AdditionalProperties { get; set; }
    public string? TenantId { get; set; }
}

public static class ScheduledScanDtoExtensions
{
    /// <summary>
    /// The arguments follow placeholder order: name first, then id.
    /// </summary>
    public static TemplateLog GetScanScheduleLogInfo(this ScheduledScanDto scheduledScan) =>
        new("(name: {scanScheduleName}, id: {scanScheduleId})", [scheduledScan.Name, scheduledScan.Id]);
}
