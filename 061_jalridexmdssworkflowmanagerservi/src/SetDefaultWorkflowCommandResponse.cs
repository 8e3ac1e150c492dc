/*
 * Result type for the set-default handler. It adds nothing to HandlerResponse.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class SetDefaultWorkflowCommandResponse : HandlerResponse
{
}
