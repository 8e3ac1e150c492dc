/*
 * Base for commands that must carry the caller's user info.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    internal class LogRequest
    {
        public required UserInfo UserInfo { get; init; }
    }
}
