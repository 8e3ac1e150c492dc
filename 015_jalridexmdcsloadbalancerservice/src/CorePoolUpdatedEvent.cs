/*
 * Message that carries a core pool ID and the kind of change; UpdateLoadBalancers switches on that
 * kind to add, delete or refresh that pool's balancer.
 */
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.load.balancer.service
{
    [DataContract]
    public sealed class CorePoolUpdatedEvent : EventBusInternalMessage
    {
        [DataMember(Name = "CorePoolId")] public string CorePoolId { get; set; }
        [DataMember(Name = "CorePoolUpdateType")] public CorePoolUpdateType CorePoolUpdateType { get; set; }
    }
}
