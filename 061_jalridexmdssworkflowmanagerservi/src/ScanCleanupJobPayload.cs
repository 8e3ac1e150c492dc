/*
 * Describes a scan cleanup job. The scan id, scan type and force-delete flag are required, while
 * the retention cutoff may be left null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ScanCleanupJobPayload
{
    public required string ScanId { get; set; }
    public required bool ForceDelete { get; set; }
    public DateTime? RetentionDateTime { get; set; }
    public required ScanType ScanType { get; set; }
}
