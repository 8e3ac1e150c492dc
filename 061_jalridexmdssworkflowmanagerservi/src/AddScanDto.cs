/*
 * Carries what is needed to add a scan: the target storage id, the scan type, start time and
 * priority, and optional name, user, schedule, partition, workflow, config and extra properties.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class AddScanDto
{
    /// <summary>
    /// StorageId is required, so an initializer that omits it does not compile, and init-only
    /// setters fix all values once built.
    /// </summary>
    public required string StorageId { get; init; }
    public string? Name { get; init; }
    public string? UserId { get; init; }
    public string? ScanScheduleId { get; init; }
    public ScanType ScanType { get; init; }
    public DateTime StartTime { get; init; }
    public string? ScanPartition { get; init; }
    public MessagePriority Priority { get; init; }
    public ScanConfigDto? ScanConfigDto { get; init; }
    public string? AdditionalProperties { get; init; }
    public string? WorkflowId { get; init; }
}
