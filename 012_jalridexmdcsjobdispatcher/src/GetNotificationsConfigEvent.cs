/*
 * Request event with no members for the notifications configuration, paired with a reply whose
 * configuration is init-only and may be null.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class GetNotificationsConfigEvent : EventBusInternalMessage;

[Serializable]
public sealed class GetNotificationsConfigRpcResponse : RpcResponse
{
    public NotificationsConfigCompleteDto? NotificationsConfig { get; init; }
}
