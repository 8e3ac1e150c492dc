/*
 * Bus message describing a change to a user: who the user is, which property changed and which
 * email address to use. Wire names are fixed by each DataMember Name.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class UpdatedUserEvent : EventBusInternalMessage
    {
        [DataMember(Name = "UserId")]
        public string UserId { get; set; }
        [DataMember(Name = "Username")]
        public string Username { get; set; }
        [DataMember(Name = "ChangedProperty")]
        public string ChangedProperty { get; set; }
        [DataMember(Name = "EmailAddressToUse")]
        public string EmailAddressToUse { get; set; }
    }
}
