/*
 * Adds no members; the update handler reports its result, key, message and parameters through
 * HandlerResponse.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class UpdateRemediationCommandResponse : HandlerResponse
{
}
