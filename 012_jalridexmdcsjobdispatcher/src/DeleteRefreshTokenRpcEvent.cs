/*
 * Plain event-bus message naming a required DeleteRefreshTokenQueryType plus a free-form string
 * input that is not required.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

internal class DeleteRefreshTokenRpcEvent : EventBusInternalMessage
{
    public required DeleteRefreshTokenQueryType Type { get; set; }

    public string Input { get; set; }
}
