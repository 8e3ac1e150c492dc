/*
 * Names the scan and whether its newest and still-running snapshots survive deletion.
 */
using MediatR;
namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScanWorkflowSnapshotCommandRequest : IRequest<DeleteScanWorkflowSnapshotCommandResponse>
{
    public required string ScanId { get; init; }
    public required bool KeepLatest { get; init; }
}
