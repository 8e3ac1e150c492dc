/*
 * Bus message reporting a storage validation result, with the async response, account and group
 * ids, protocol and an optional storage message.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class ValidateStorageFinishedEvent : EventBusInternalMessage
{
    public StorageMessage? StorageMessage { get; set; }
    public required string AccountId { get; set; }
    public required string GroupId { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required AsyncResponse Response { get; set; }
}
