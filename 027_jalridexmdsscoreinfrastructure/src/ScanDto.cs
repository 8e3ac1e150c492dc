/*
 * Serializable transfer shapes for one scan run: ScanDto carries the scan's identity, owning
 * storage, start and stop times, discovery and scanning states, collected errors and the workflow,
 * user, schedule and tenant links it belongs to, and nests a ScanConfigDto that in turn holds
 * optional real-time scan settings.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// One scan run of a storage as passed between the services.
/// </summary>
[Serializable]
public class ScanDto
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public string StorageId { get; set; }
    public ScanType ScanType { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime StopTime { get; set; }
    /// <summary>
    /// Starts as an empty string, and Errors as an empty list, so a freshly created instance never
    /// holds null in either.
    /// </summary>
    public string ScanPartition { get; set; } = string.Empty;
    public string? WorkflowId { get; set; }
    public string ExecutionId { get; set; }
    public DiscoveryState DiscoveryState { get; set; }
    public ScanningState ScanningState { get; set; }
    public List<string> Errors { get; set; } = [];
    public ScanConfigDto ScanConfigDto { get; set; }
    public MessagePriority Priority { get; set; }
    public string? AdditionalProperties { get; set; }
    public string? UserId { get; set; }
    public string? ScanScheduleId { get; set; }
    public string? TenantId { get; set; }
}

[Serializable]
public sealed class ScanConfigDto
{
    /// <summary>
    /// Nullable, so a scan configuration can carry no real-time settings at all.
    /// </summary>
    public RealTimeScanConfigDto? RealTimeScanConfig { get; set; }
}

[Serializable]
public sealed class RealTimeScanConfigDto
{
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Nullable, so enabled real-time settings may still have no start date.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public RealTimeHandlingType HandlingType { get; set; }
}
