/*
 * Holds a workflow's status for each of four technologies, is stored by the Workflow mapping as
 * one jsonb column, and requires all four entries to be set when constructed.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class WorkflowSupportedTechnologies
{
    public required SupportedTechnology Dlp { get; init; }
    public required SupportedTechnology DeepCdr { get; init; }
    public required SupportedTechnology SandBox { get; init; }
    public required SupportedTechnology Metascan { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class SupportedTechnology
{
    public required TechnologyStatus Status { get; init; }
}
