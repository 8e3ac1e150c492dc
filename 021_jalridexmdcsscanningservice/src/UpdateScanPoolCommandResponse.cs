/*
 * Update outcome, carried entirely by the HandlerResponse base members.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

internal sealed class UpdateScanPoolCommandResponse : HandlerResponse
{
}
