/*
 * Bus message to create a storage, carrying its creation details, the account's credentials, that
 * account's other storages and the protocol, all required.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class CreateStorageEvent : EventBusInternalMessage
{
    public required CreateStorageInformation StorageInformation { get; set; }
    public required AccountMessage AccountMessage { get; set; }
    public required IEnumerable<StorageMessage> SameAccountStorages { get; set; }
    public required ProtocolType ProtocolType { get; set; }
}
