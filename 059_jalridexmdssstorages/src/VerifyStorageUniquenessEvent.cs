/*
 * Bus request checking whether one storage record is unique among storages of the same vendor
 * type, for a given protocol.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class VerifyStorageUniquenessEvent : EventBusInternalMessage
{
    public required StorageMessage Storage { get; set; }
    public required IEnumerable<StorageMessage> SameVendorTypeStorages { get; set; }
    public required ProtocolType ProtocolType { get; set; }
}
