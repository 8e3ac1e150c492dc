/*
 * Returns a single user count to the caller as serialized data.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class GetUserCountDto
{
    [DataMember]
    public long UserCount { get; set; }
}
