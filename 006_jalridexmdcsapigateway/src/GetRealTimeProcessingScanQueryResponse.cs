/*
 * Response for the real-time scan query; Result separates a missing storage from a missing scan,
 * and only Scan is serialized.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class GetRealTimeProcessingScanQueryResponse : RestResponse
{
    [DataMember]
    public RealTimeScanDto Scan { get; set; }
    internal ResultType Result { get; init; }

    internal enum ResultType
    {
        Success,
        FailedStorageNotFound,
        FailedRealTimeScanNotFound
    }
}
