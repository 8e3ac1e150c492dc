/*
 * Bus message that names a core pool by its CorePoolId and pairs it with a CorePoolUpdateType
 * value from the models namespace.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class CorePoolUpdatedEvent : EventBusInternalMessage
{
    [DataMember(Name = "CorePoolId")]
    public string CorePoolId { get; set; }

    [DataMember(Name = "CorePoolUpdateType")]
    public CorePoolUpdateType CorePoolUpdateType { get; set; }

}
