/*
 * Response for the last-completed-scan query; Result has only Success, and Scan is null when no
 * scan exists.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class GetLastCompletedScanQueryResponse : RestResponse
{
    [DataMember]
    public ScanDto Scan { get; set; }
    internal ResultType Result { get; init; }

    internal enum ResultType
    {
        Success
    }
}
