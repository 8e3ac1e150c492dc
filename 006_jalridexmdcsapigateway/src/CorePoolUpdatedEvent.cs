using System.Runtime.Serialization;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Event used to alert all load balancers about an update on core pools.
    /// Can be used to reevaluate core availability.
    /// </summary>
    [DataContract]
    public sealed class CorePoolUpdatedEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Unique identifier for the corePool entry that was updated.
        /// </summary>
        [DataMember(Name= "CorePoolId")]
        public string CorePoolId { get; set; }

        /// <summary>
        /// Describes the type of update that occured.
        /// </summary>
        [DataMember(Name= "CorePoolUpdateType")]
        public CorePoolUpdateType CorePoolUpdateType { get; set; }
    }
}
