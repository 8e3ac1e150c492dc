/*
 * Base for requests carrying the acting user's UserInfo, which must be set when the request is
 * created.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.license.client;

public class LogRequest
{
    public required UserInfo UserInfo { get; set; }
}
