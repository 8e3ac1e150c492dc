/*
 * Bus message whose only own field is the StorageId string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class StorageAddedEvent : EventBusInternalMessage
{
    [DataMember(Name = "StorageId")]
    public string StorageId { get; set; }
}
