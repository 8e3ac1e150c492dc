/*
 * Log-message event carrying a required NotificationsConfigDto, paired with an RpcResponse subtype
 * that has no members.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class UpdateVPackNotificationsEvent : EventBusInternalLogMessage
{
    public required NotificationsConfigDto NotificationsParameters { get; set; }
}

public sealed class UpdateVPackNotificationsRpcResponse : RpcResponse;
