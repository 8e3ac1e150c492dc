using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

/// <summary>
/// Bus request to validate storage details against storages of the same vendor type, with the
/// protocol, group and account ids; OutdatedStorage is the only optional member.
/// </summary>
[Serializable]
public sealed class ValidateStorageEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; set; }
    public StorageMessage? OutdatedStorage { get; set; }
    public required IEnumerable<StorageMessage> SameVendorTypeStorages { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
}
