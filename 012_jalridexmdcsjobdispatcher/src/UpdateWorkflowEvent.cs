/*
 * Workflow update request made of a required workflow ID and an UpdateWorkflowDto in which every
 * member is nullable, so a sender can leave any of them unset.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class UpdateWorkflowEvent : EventBusInternalLogMessage
{
    public required string WorkflowId { get; set; }

    public required UpdateWorkflowDto Workflow { get; set; }
}

[Serializable]
internal sealed class UpdateWorkflowDto
{
    public string? Name { get; set; }
    public string? ScanPoolId { get; set; }
    public string? UserAgent { get; set; }
    public IEnumerable<string>? Rules { get; set; }
    public string? FailOverScanPoolId { get; set; }
    public bool? FailOverDisabled { get; set; }
    public FiltersDto? Filters { get; set; }
    public bool? IsIdentityScanningEnabled { get; set; }
    /// <summary>
    /// Unlike the other members, this one is init-only, so it can be given only when the DTO is
    /// created.
    /// </summary>
    public int? ScanIntervalDays { get; init; }
    public ScanProcessFlowDto? ScanProcessFlow { get; set; }
}
