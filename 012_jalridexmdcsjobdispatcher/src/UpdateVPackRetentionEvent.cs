/*
 * Log-message event carrying a required RetentionConfigDto, paired with an RpcResponse subtype
 * that adds nothing.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class UpdateVPackRetentionEvent : EventBusInternalLogMessage
{
    public required RetentionConfigDto RetentionParameters { get; set; }
}

public sealed class UpdateVPackRetentionRpcResponse : RpcResponse;
