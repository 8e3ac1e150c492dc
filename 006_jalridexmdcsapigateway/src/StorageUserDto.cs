/*
 * Two data contract shapes returned to clients: a storage user with id, user name, full name and
 * email, and a storage location with id, name and an availability flag.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class StorageUserDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Email { get; set; }
    }

    [DataContract]
    public sealed class StorageLocationDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool IsAvailable { get; set; }
    }
}
