/*
 * Defines the per-scan snapshot of a workflow, with its pools, instances, storage, account and
 * statistics. It also defines the FileDefinitionDto and ConfigurableBlockingStrategyDto that
 * FileExtensions.IsBlocked reads. The extensions mask sensitive data in place across a snapshot's
 * pools, scan instances and nested workflow, for one snapshot or a sequence of them.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    [Serializable]
    public sealed class ScanWorkflowSnapshotDto
    {
        public required string Id { get; set; }

        public required string ScanId { get; set; }

        public required WorkflowDto Workflow { get; set; }

        public required long StartTimestamp { get; set; }

        public required long StopTimestamp { get; set; }


        public ScanPoolDto? ScanPool { get; init; }

        public IEnumerable<ScanInstanceDto>? ScanInstances { get; init; }

        public ScanPoolDto? FailOverScanPool { get; init; }
        public IEnumerable<ScanInstanceDto>? FailOverScanInstances { get; init; }

        public NewStorage Storage { get; set; }

        public required WorkflowStatisticsDto WorkflowStatistics { get; init; }

        /// <summary>
        ///     The account information should be null when we only host it in API
        ///     In API, we know it by storage and definition
        /// </summary>
        public AccountDto? Account { get; set; }

        public DateTime? RealTimeStartDate { get; init; }
    }

    [Serializable]
    public sealed class FileDefinitionDto
    {
        /// <summary>
        /// Only the value Configurable makes IsBlocked consult ConfigurableBlockingStrategy; Strict
        /// and any other value use the scan result's own check.
        /// </summary>
        public required FileBlockingStrategy BlockingStrategy { get; set; }
        public required ConfigurableBlockingStrategyDto ConfigurableBlockingStrategy { get; init; }
    }

    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    [Serializable]
    public sealed class ConfigurableBlockingStrategyDto
    {
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }

    public static class ScanWorkflowSnapshotDtoExtensions
    {
        /// <summary>
        /// Works in place; the Workflow call also hides the workflow's own ScanPool and
        /// FailOverScanPool, which are separate properties from the snapshot's pools.
        /// </summary>
        public static void HideSensitiveData(this ScanWorkflowSnapshotDto current)
        {
            current.ScanPool?.HideSensitiveData();
            current.FailOverScanPool?.HideSensitiveData();
            // ToList enumerates once so ForEach can run, and the changes stay on the objects that
            // enumeration yields.
            current.ScanInstances?.ToList().ForEach(instance => instance.HideSensitiveData());
            current.FailOverScanInstances?.ToList().ForEach(instance => instance.HideSensitiveData());
            current.Workflow.HideSensitiveData();
        }

        public static void HideSensitiveData(this IEnumerable<ScanWorkflowSnapshotDto> current)
        {
            current.ToList().ForEach(snapshot => snapshot.HideSensitiveData());
        }
    }
}
