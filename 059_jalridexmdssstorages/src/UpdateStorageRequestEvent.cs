/*
 * Bus message to update a storage, giving the new details, the id of the storage being replaced,
 * and the group and account ids.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class UpdateStorageRequestEvent : EventBusInternalMessage
{
    public required StorageInformation StorageInformation { get; set; }
    public required string OutdatedStorageId { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
}
