/*
 * Defines the workflow DTO that ties a scan pool, an optional failover pool, filters, a file
 * definition and remediations together. Its extensions mask the pools' sensitive data and format a
 * log entry naming the workflow.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    [Serializable]
    public sealed class WorkflowDto
    {
        public required string Id { get; set; }

        public string? ScanPoolId { get; init; }

        public ScanProcessFlowDto? ScanProcessFlow { get; init; }

        public required bool IsIdentityScanningEnabled { get; init; }

        public int? ScanIntervalDays { get; init; }

        public IEnumerable<string>? Rules { get; init; }

        [EnumDataType(typeof(WorkflowTypeDto))]
        public WorkflowTypeDto Type { get; init; }

        public WorkflowSupportedTechnologiesDto? WorkflowSupportedTechnologies { get; set; }

        public required string Name { get; init; }

        public string? UserAgent { get; set; }

        public ScanPoolDto? ScanPool { get; init; }

        public string? FailOverScanPoolId { get; init; }
        public ScanPoolDto? FailOverScanPool { get; init; }
        public required FiltersDto Filters { get; init; }
        /// <summary>
        /// Read by FileExtensions.IsBlocked to choose the blocking strategy.
        /// </summary>
        public FileDefinitionDto? FileDefinition { get; init; }

        public required IEnumerable<RemediationDto> Remediations { get; set; }

        public string? TenantId { get; set; }
    }

    public static class WorkflowDtoExtensions
    {
        /// <summary>
        /// Touches only the two pool properties; ScanWorkflowSnapshotDto.HideSensitiveData calls
        /// this for its nested workflow.
        /// </summary>
        public static void HideSensitiveData(this WorkflowDto current)
        {
            current.ScanPool?.HideSensitiveData();
            current.FailOverScanPool?.HideSensitiveData();
        }

        /// <summary>
        /// Omits the Id placeholder when Id is blank, so Id "" logs only the name; otherwise Id
        /// comes before Name in both the template and the argument array.
        /// </summary>
        public static TemplateLog GetWorkflowLogInfo(this WorkflowDto workflow) =>
            string.IsNullOrWhiteSpace(workflow.Id)
                ? new TemplateLog("Workflow (Name: {WorkflowName}) ", [workflow.Name])
                : new TemplateLog("Workflow (Id: {WorkflowId}; Name: {WorkflowName}) ", [workflow.Id, workflow.Name]);
    }
}
