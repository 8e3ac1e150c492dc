/*
 * Names the snapshot whose statistics change and the new remediation statistics; both must be set.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class UpdateStatisticsScanWorkflowSnapshotCommandRequest : IRequest<UpdateStatisticsScanWorkflowSnapshotCommandResponse>
{
    internal required string WorkflowSnapshotId { get; init; }
    internal required RemediationsStatisticsProjectionDto RemediationsStatistics { get; init; }
}
