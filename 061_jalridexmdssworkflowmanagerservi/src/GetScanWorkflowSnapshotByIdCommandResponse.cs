/*
 * Returns one scan workflow snapshot DTO along with the handler's result fields.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotByIdCommandResponse : mdcs.common.HandlerResponse
{
    public ScanWorkflowSnapshotDto ScanWorkflowSnapshot { get; init; }
}
