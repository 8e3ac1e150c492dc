/*
 * Groups four required per-technology entries for a workflow, each wrapping a single required
 * TechnologyStatusDto.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    [Serializable]
    public class WorkflowSupportedTechnologiesDto
    {
        public required SupportedTechnologyDto Dlp { get; init; }
        public required SupportedTechnologyDto DeepCdr { get; init; }
        public required SupportedTechnologyDto SandBox { get; init; }
        public required SupportedTechnologyDto Metascan { get; init; }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    [Serializable]
    public class SupportedTechnologyDto
    {
        /// <summary>
        /// Being required and init-only, the status is set when the object is created.
        /// </summary>
        public required TechnologyStatusDto Status { get; init; }
    }
}
