/*
 * Result of deleting scheduled scans, using only HandlerResponse's fields.
 */
namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScheduledScanCommandResponse : mdcs.common.HandlerResponse
{
}
