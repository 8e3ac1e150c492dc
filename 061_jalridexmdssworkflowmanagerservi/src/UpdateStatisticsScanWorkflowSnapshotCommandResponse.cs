/*
 * Result of a statistics update, using only HandlerResponse's fields.
 */
namespace jalridex.mdss.workflowmanager.service;

internal sealed class UpdateStatisticsScanWorkflowSnapshotCommandResponse : mdcs.common.HandlerResponse
{
}
