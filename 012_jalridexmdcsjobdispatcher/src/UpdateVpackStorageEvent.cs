/*
 * Log-message event naming a storage by required ID together with its required
 * VPackStorageParameters, plus a reply type that has no members.
 */
using jalridex.mdss.ocm;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class UpdateVPackStorageEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; set; }

    public required VPackStorageParameters StorageParameters { get; set; }
}

public sealed class UpdateVPackStorageRpcResponse : RpcResponse;
