/*
 * Holds the fields for creating a workflow. Name and ScanPoolId must be set in the initializer,
 * the rest are optional, and Filters starts as a new FiltersDto instance, so it is non-null unless
 * assigned.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class AddWorkflowDto
{
    public required string Name { get; set; }
    public required string ScanPoolId { get; set; }
    public IEnumerable<string>? Rules { get; set; }
    public string? UserAgent { get; set; }
    public string? FailOverScanPoolId { get; set; }
    public FiltersDto Filters { get; set; } = new();
    public ScanProcessFlow ScanProcessFlow { get; set; }
    public bool IsIdentityScanningEnabled { get; set; }
    public short? ScanIntervalDays { get; set; }
}
