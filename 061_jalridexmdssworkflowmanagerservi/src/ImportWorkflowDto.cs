/*
 * Carries a whole workflow for import. Id, Name, Filters and Remediations must be set when the
 * object is created, and the other members may be left out. When Type is left out it falls back to
 * its enum's zero value.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class ImportWorkflowDto
{
    public required string Id { get; set; }
    public required string Name { get; set; }
    public string? ScanPoolId { get; set; }
    public ScanProcessFlowDto? ScanProcessFlow { get; set; }
    public IEnumerable<string>? Rules { get; set; }
    public WorkflowTypeDto Type { get; set; }
    public string? UserAgent { get; set; }
    public string? FailOverScanPoolId { get; set; }
    public required FiltersDto Filters { get; set; }
    public FileDefinitionDto? FileDefinition { get; init; }

    /// <summary>
    /// Because the member is required it must still be assigned, so the empty list only lasts until
    /// that assignment.
    /// </summary>
    public required ICollection<RemediationDto> Remediations { get; init; }
        = new List<RemediationDto>();

    public WorkflowSupportedTechnologiesDto? WorkflowSupportedTechnologies { get; set; }
    public bool? IsIdentityScanningEnabled { get; set; }
    public int? ScanIntervalDays { get; init; }
}
