/*
 * Message carrying one storage id, the same shape as StorageAddedEvent; only the type tells them
 * apart.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class StorageDeletedEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(StorageId))]
    public string StorageId { get; set; }
}
