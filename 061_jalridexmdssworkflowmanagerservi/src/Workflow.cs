/*
 * Entity for a scan workflow: its name, type, scan flow, scan pool choice and file blocking and
 * filter settings, plus audit and tenant fields. It is the parent of the scans, snapshots,
 * scheduled scans and remediations that point to it.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class Workflow : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    /// <summary>
    /// Settable so RenameWorkflowIfItExists can add a suffix on a name clash.
    /// </summary>
    public required string Name { get; set; }

    public required WorkflowType Type { get; set; }

    public required ScanProcessFlow ScanProcessFlow { get; set; }

    public required bool IsIdentityScanningEnabled { get; set; }

    public short? ScanIntervalDays { get; set; }

    /// <summary>
    /// Has no default, so it may be null when not set.
    /// </summary>
    public ICollection<string> Rules { get; init; }

    public WorkflowSupportedTechnologies WorkflowSupportedTechnologies { get; set; }    

    public string UserAgent { get; init; }

    public string ScanPoolId { get; init; }

    public string FailOverScanPoolId { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string TenantId { get; init; }

    public FileDefinition FileDefinition { get; init; }

    public Filters Filters { get; init; }

    public ICollection<Scan> Scans { get; init; } = new List<Scan>();

    /// <summary>
    /// Array.Empty is a fixed-size empty array, so adding items through this property fails unless
    /// a different collection is assigned; the sibling collections are growable lists.
    /// </summary>
    public IEnumerable<ScanWorkflowSnapshot> ScanWorkflowSnapshots { get; init; } = Array.Empty<ScanWorkflowSnapshot>();

    public ICollection<ScheduledScan> ScheduledScans { get; init; } = new List<ScheduledScan>();

    public ICollection<Remediation> Remediations { get; init; } = new List<Remediation>();
}
