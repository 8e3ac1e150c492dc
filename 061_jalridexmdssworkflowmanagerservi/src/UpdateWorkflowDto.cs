/*
 * Carries changes to a workflow. Every member is nullable, so an instance can hold any subset of
 * values. Unlike the import form, ScanProcessFlow uses the ScanProcessFlow type rather than a DTO.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class UpdateWorkflowDto
{
    public string? Name { get; set; }
    public string? ScanPoolId { get; set; }
    public IEnumerable<string>? Rules { get; set; }
    public string? UserAgent { get; set; }
    public string? FailOverScanPoolId { get; set; }
    public bool? FailOverDisabled { get; set; }
    public UpdateFiltersDto? Filters { get; set; }
    public FileDefinitionDto? FileDefinition { get; set; }
    public ScanProcessFlow? ScanProcessFlow { get; set; }
    public bool? IsIdentityScanningEnabled { get; set; }
    public int? ScanIntervalDays { get; set; }
}
