/*
 * Returns a sequence of user entries with a separate total count, both as serialized response
 * data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class EnumerateUsersDto
    {
        [DataMember]
        public IEnumerable<UserDto>? Entries { get; set; }

        [DataMember]
        public long TotalCount { get; set; }
    }
}
