/*
 * Response that carries one scan-schedule count along with the common fields inherited from
 * RestResponse.
 */
using System.Runtime.Serialization;
using MongoDB.Bson;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetScanSchedulesCountDto : RestResponse
    {
        [DataMember]
        public int ScanSchedulesCount { get; set; }
    }
}
