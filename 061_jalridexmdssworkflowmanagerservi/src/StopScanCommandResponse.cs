/*
 * Adds no members; it relies on the inherited result, message and key.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class StopScanCommandResponse : HandlerResponse
{
}
