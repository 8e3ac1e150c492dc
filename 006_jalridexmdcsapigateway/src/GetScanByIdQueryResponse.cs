/*
 * Response for the scan-by-id query; only Scan is serialized, and it stays null on NotFound.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class GetScanByIdQueryResponse : RestResponse
{
    [DataMember]
    public ScanDto Scan { get; set; }
    internal ResultType Result { get; init; }

    internal enum ResultType
    {
        Success,
        NotFound
    }
}
