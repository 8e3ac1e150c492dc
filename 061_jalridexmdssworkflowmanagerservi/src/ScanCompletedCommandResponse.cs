/*
 * Scan completion result with only the base response fields.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanCompletedCommandResponse : HandlerResponse
{
}
