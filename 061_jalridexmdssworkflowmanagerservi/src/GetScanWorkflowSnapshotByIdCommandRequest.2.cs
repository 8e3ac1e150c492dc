/*
 * Requests one scan workflow snapshot by its required ID.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotByIdCommandRequest : IRequest<GetScanWorkflowSnapshotByIdCommandResponse>
{
    public required string ScanWorkflowSnapshotId { get; init; }
}
