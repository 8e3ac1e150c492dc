/*
 * Bus message to edit a storage, carrying the new details, the current record, the existing
 * storages, the protocol and the account credentials, all required.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EditStorageEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; set; }
    public required StorageMessage Storage { get; set; }
    public required IEnumerable<StorageMessage> ExistingStorages { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required AccountMessage AccountMessage { get; set; }
}
