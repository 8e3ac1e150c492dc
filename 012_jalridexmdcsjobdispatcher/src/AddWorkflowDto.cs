/*
 * Input for adding a workflow: Name and ScanPoolId are required members, so an object initializer
 * must set them; Filters starts as an empty FiltersDto and the optional fields may stay null.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddWorkflowDto
{
    public required string Name { get; set; }
    public required string ScanPoolId { get; set; }
    public IEnumerable<string>? Rules { get; set; }
    public string? UserAgent { get; set; }
    public string? FailOverScanPoolId { get; set; }
    public FiltersDto Filters { get; set; } = new();
    public ScanProcessFlowDto ScanProcessFlow { get; set; }
    public bool IsIdentityScanningEnabled { get; set; }
    public int ScanIntervalDays { get; set; }
}
