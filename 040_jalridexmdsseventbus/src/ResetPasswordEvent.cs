/*
 * Pairs a user id with a token string in one message; neither value is checked here.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class ResetPasswordEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(SecureToken))]
    public string SecureToken { get; set; }
    
    [DataMember(Name = nameof(UserId))]
    public string UserId { get; set; }
}
