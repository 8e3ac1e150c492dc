/*
 * Carries only the id of the snapshot to fetch, which must be set at initialisation.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotByIdCommandRequest : IRequest<GetScanWorkflowSnapshotByIdCommandResponse>
{
	public required string ScanWorkflowSnapshotId { get; init; }
}
