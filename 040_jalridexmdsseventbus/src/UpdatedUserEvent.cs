/*
 * Describes a change to one user with a user id, a username, the changed property named as a
 * string, and an email address to use.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class UpdatedUserEvent : EventBusInternalMessage
    {
        [DataMember(Name = nameof(UserId))]
        public string UserId { get; set; }

        [DataMember(Name = nameof(Username))]
        public string Username { get; set; }

        /// <summary>
        /// ChangedProperty is free text, so sender and receiver must agree on its values outside
        /// this type.
        /// </summary>
        [DataMember(Name = nameof(ChangedProperty))]
        public string ChangedProperty { get; set; }

        [DataMember(Name = nameof(EmailAddressToUse))]
        public string EmailAddressToUse { get; set; }
    }
}
