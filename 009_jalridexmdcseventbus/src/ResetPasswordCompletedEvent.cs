/*
 * Bus message carrying just the UserId string besides the inherited fields.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class ResetPasswordCompletedEvent : EventBusInternalMessage
{
    [DataMember(Name = "UserId")] public string UserId { get; set; }
}
