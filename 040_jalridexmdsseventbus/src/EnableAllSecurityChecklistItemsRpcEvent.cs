/*
 * Message that carries a single storage id and nothing else; the message type itself says what is
 * requested.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class EnableAllSecurityChecklistItemsRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(StorageId))]
    public string StorageId { get; set; }
}
