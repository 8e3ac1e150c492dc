/*
 * HandlerResponse subtype with no members of its own.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class TestWorkflowCommandResponse : HandlerResponse
{
}
