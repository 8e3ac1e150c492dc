/*
 * Wraps the user information for a log request, which must be set on construction.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal class LogRequest
{
    public required UserInfo UserInfo { get; init; }
}
