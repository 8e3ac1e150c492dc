/*
 * Returns the snapshots found for a scan, as an empty list when none exist.
 */
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotsByScanIdCommandResponse : mdcs.common.HandlerResponse
{
    public IEnumerable<ScanWorkflowSnapshotDto> ScanWorkflowSnapshots { get; init; }
}
