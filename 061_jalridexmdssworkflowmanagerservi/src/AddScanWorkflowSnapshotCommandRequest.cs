/*
 * Carries the inputs for one snapshot: the scan, the workflow to freeze, the scan start time, and
 * the storage and account copies stored with it.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AddScanWorkflowSnapshotCommandRequest : IRequest<AddScanWorkflowSnapshotCommandResponse>
{
    internal required string ScanId { get; init; }
    internal required string WorkflowId { get; init; }
    internal required DateTime ScanStartTime { get; init; }
    internal required NewStorage Storage { get; init; }
    internal required AccountDto Account { get; set; }
    internal DateTime? RealTimeStartDate { get; init; }
}
