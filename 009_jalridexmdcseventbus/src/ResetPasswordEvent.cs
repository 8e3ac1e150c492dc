/*
 * Carries a SecureToken string together with a UserId string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class ResetPasswordEvent : EventBusInternalMessage
{
    [DataMember(Name = "SecureToken")]
    public string SecureToken { get; set; }

    [DataMember(Name = "UserId")] public string UserId { get; set; }
}
