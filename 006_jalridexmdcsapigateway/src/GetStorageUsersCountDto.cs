/*
 * Response carrying a single long count of storage users, along with the base key and message.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetStorageUsersCountDto : RestResponse
    {
        [DataMember]
        public long StorageUsersCount { get; set; }
    }
}
