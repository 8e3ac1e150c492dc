/*
 * Entity for one scan run. It holds timing, discovery and scanning states, collected errors and
 * real-time settings, plus links to its storage, schedule, workflow and per-workflow snapshots.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class Scan : IAuditable, IMultiTenant
{
	public required string Id { get; init; }
	public string? Name { get; init; }
	/// <summary>
	/// Both times start at DateTime.MinValue until assigned. StartTime is init-only, while StopTime
	/// can still be set later.
	/// </summary>
	public DateTime StartTime { get; init; } = DateTime.MinValue;
	public DateTime StopTime { get; set; } = DateTime.MinValue;
	public string ScanPartition { get; set; } = string.Empty;
	public DiscoveryState DiscoveryState { get; set; }
	public ScanningState ScanningState { get; set; }
	/// <summary>
	/// Errors starts as an empty list, so a newly built Scan never has a null collection to append
	/// to.
	/// </summary>
	public List<string> Errors { get; init; } = new();
	public ScanType ScanType { get; init; }
	/// <summary>
	/// Id, ExecutionId, RealTimeIsEnabled, RealTimeStartDate, RealTimeHandlingType and StorageId
	/// are required, so every object initializer must supply them.
	/// </summary>
	public required string ExecutionId { get; set; }
	public MessagePriority Priority { get; set; }
	public required bool RealTimeIsEnabled { get; set; }
	public required DateTime RealTimeStartDate { get; set; }
	public required RealTimeHandlingType RealTimeHandlingType { get; init; }
	public string? AdditionalProperties { get; init; }
	public required string StorageId { get; init; }
	public string? ScanScheduleId { get; init; }
	public string? UserId { get; init; }
	public string? WorkflowId { get; set; }

	public DateTime? CreatedAt { get; set; }

	public DateTime? LastUpdated { get; set; }

	public string? TenantId { get; init; }

	public ScheduledScan? ScheduleScan { get; init; }

	public Workflow? Workflow { get; init; }

	public IEnumerable<ScanWorkflowSnapshot>? ScanWorkflowSnapshots { get; init; }
}
