/*
 * Carries a single user id as the whole message body.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class ResetPasswordCompletedEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(UserId))]
    public string UserId { get; set; }
}
