/*
 * Carries a request to configure a real-time scan: optional state changes, workflow, timing,
 * partition, name, execution and priority, plus a mandatory scan configuration.
 */
using jalridex.mdcs.common;
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class ConfigureRtpScanDto
{
    /// <summary>
    /// EnumDataType validation accepts null, and otherwise only defined DiscoveryState members, so
    /// an out-of-range number cast to the enum fails validation.
    /// </summary>
    [EnumDataType(typeof(DiscoveryState))]
    public DiscoveryState? DiscoveryState { get; set; }
    [EnumDataType(typeof(ScanningState))]
    public ScanningState? ScanningState { get; set; }

    public string? WorkflowId { get; set; }
    public DateTime? StartTime { get; set; }
    public string? ScanPartition { get; set; }
    public string? Name { get; set; }
    public string? ExecutionId { get; set; }
    [EnumDataType(typeof(MessagePriority))] public MessagePriority? Priority { get; set; }
    public required ScanConfigDto ScanConfigDto { get; set; }
}
