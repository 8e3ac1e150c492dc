/*
 * Carries a user's ID, names, email and role for the data-contract serializer; only the
 * DataMember-marked properties are serialized.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UserDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public UserRole Role { get; set; }
    }
}
