/*
 * Carries a partial update for a scan identified by ScanId. Every other field is optional, and
 * audit logging is on by default.
 */
using jalridex.mdcs.common;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class UpdateScanDto
{
    public required string ScanId { get; set; }
    /// <summary>
    /// EnumDataType validation passes null and otherwise accepts only defined members.
    /// </summary>
    [EnumDataType(typeof(DiscoveryState))] public DiscoveryState? DiscoveryState { get; set; }
    [EnumDataType(typeof(ScanningState))] public ScanningState? ScanningState { get; set; }

    public string? WorkflowId { get; set; }
    public DateTime? StartTime { get; set; }
    public string? ScanPartition { get; set; }
    public string? ExecutionId { get; set; }
    [EnumDataType(typeof(MessagePriority))] public MessagePriority? Priority { get; set; }
    public ScanConfigDto? ScanConfigDto { get; set; }
    public bool LogAudit { get; set; } = true;
    public string? AdditionalProperties { get; set; }
    public IList<string>? Errors { get; set; }
}
