/*
 * Response body of the scans report: the converted entries and the total count of matches.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class GetScansReportQueryResponse : RestResponse
{
    [DataMember]
    public IEnumerable<ScanDto> Entries { get; set; }
    [DataMember]
    public long TotalCount { get; set; }
}
