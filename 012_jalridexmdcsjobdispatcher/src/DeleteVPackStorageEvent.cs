/*
 * Log-message event naming a storage by ID for deletion, paired with an RpcResponse subtype that
 * adds no members.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class DeleteVPackStorageEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; set; }
}

public sealed class DeleteVPackStorageRpcResponse : RpcResponse;
