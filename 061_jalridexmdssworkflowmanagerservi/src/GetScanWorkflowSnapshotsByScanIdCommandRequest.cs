/*
 * Requests the snapshots of one scan; setting IsExport to true also decrypts their credentials.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotsByScanIdCommandRequest : IRequest<GetScanWorkflowSnapshotsByScanIdCommandResponse>
{
    public required string ScanId { get; init; }
    public bool? IsExport { get; init; }
}
