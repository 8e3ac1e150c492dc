/*
 * Entity that records, per scan, frozen copies of the workflow and its statistics, storage,
 * account, scan pools and scan instances as they stood for that scan. Each copy sits next to the
 * id of its source, so later edits to the source rows leave the recorded copy unchanged.
 * Navigation properties link the record back to its scan, workflow and statistics row.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanWorkflowSnapshot : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required long StartTimestamp { get; init; }

    public required long StopTimestamp { get; init; }

    public required string ScanId { get; init; }

    public string WorkflowId { get; init; }

    public string StorageId { get; init; }

    public string AccountId { get; init; }

    public string ScanPoolId { get; init; }

    public string FailoverScanPoolId { get; init; }

    public string WorkflowStatisticsId { get; init; }

    public required WorkflowDto WorkflowSnapshot { get; init; }

    public required WorkflowStatisticsDto WorkflowStatisticsSnapshot { get; init; }

    public NewStorage StorageSnapshot { get; init; }

    public AccountDto AccountSnapshot { get; init; }

    public ScanPoolDto ScanPoolSnapshot { get; init; }

    public ScanPoolDto FailOverScanPoolSnapshot { get; init; }

    /// <summary>
    /// Defaults to an empty sequence, so readers get no null when it is not set.
    /// </summary>
    public IEnumerable<ScanInstanceDto> ScanInstancesSnapshot { get; init; } = Array.Empty<ScanInstanceDto>();

    /// <summary>
    /// Unlike the primary instances, this has no default and stays null when not set.
    /// </summary>
    public IEnumerable<ScanInstanceDto> FailOverScanInstancesSnapshot { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string TenantId { get; init; }

    public DateTime? RealTimeStartDate { get; init; }

    public Scan Scan { get; init; }

    public Workflow Workflow { get; init; }

    /// <summary>
    /// One-to-one partner found through WorkflowStatisticsId.
    /// </summary>
    public WorkflowStatistics WorkflowStatistics { get; init; }
}
