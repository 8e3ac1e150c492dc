/*
 * Carries a free-text reason string as the only field of a shutdown message.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class ShutDownPostActionsServiceEvent : EventBusInternalMessage
    {
        [DataMember(Name = nameof(Reason))]
        public string Reason { get; set; }
    }
}
