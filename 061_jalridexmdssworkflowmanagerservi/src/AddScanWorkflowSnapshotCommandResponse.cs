/*
 * Response for snapshot creation; it adds nothing to the base handler response.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AddScanWorkflowSnapshotCommandResponse : HandlerResponse
{
}
