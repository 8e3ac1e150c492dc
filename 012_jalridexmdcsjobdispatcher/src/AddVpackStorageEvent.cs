/*
 * Pairs a log-message event carrying required VPackStorageParameters with an RpcResponse subtype
 * that declares no members of its own.
 */
using jalridex.mdss.ocm;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class AddVPackStorageEvent : EventBusInternalLogMessage
{
    public required VPackStorageParameters StorageParameters { get; set; }
}

public sealed class AddVPackStorageRpcResponse : RpcResponse;
