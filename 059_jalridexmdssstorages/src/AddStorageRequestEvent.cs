/*
 * Bus message asking to add a storage, carrying its details plus the required group and account
 * ids.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class AddStorageRequestEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
}
