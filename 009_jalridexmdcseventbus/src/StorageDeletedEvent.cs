/*
 * Event-bus message carrying one storage identifier under an explicitly named data member.
 */
using jalridex.mdcs.file.operations;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class StorageDeletedEvent : EventBusInternalMessage
{
    /// <summary>
    /// The nameof expression keeps the serialized name equal to the property name, the same as the
    /// default.
    /// </summary>
    [DataMember(Name = nameof(StorageId))]
    public string StorageId { get; set; }
}
