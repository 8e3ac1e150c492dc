/*
 * Paged audit log reply. Result is internal and not a DataMember, so it stays out of the data
 * contract, while Entries, FilterCount and TotalCount are in it. Entries is left null on failure.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MediatR;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class EnumerateLogsQueryResponse : RestResponse
{
    internal enum ResultType
    {
        Success,
        Error,
        InternalError
    }
    internal ResultType Result { get; init; }
    [DataMember] public IEnumerable<AuditLogDto> Entries { get; set; }

    [DataMember]
    public long FilterCount { get; set; }

    [DataMember]
    public long TotalCount { get; set; }
}
