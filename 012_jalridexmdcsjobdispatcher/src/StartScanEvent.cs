/*
 * Log-message event describing a scan to start. Storage, name, workflow and scan config are
 * required, while schedule ID, partition, base URL and additional properties are optional.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class StartScanEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; set; }
    public required string Name { get; set; }
    public required string WorkflowId { get; set; }
    public string? AdditionalProperties { get; set; }
    public required ScanConfigDto ScanConfigDto { get; set; }
    public string? ScanScheduleId { get; set; }
    /// <summary>
    /// Neither nullable nor required, so when unset it holds the ScanType value 0.
    /// </summary>
    public ScanType ScanType { get; set; }
    public string? ScanPartition { get; set; }
    public string? MdssBaseUrl { get; set; }
}
