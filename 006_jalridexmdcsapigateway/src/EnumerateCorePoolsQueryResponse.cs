/*
 * Serialisable result of the core pool query, holding the pools as DTO entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class EnumerateCorePoolsQueryResponse
{
    [DataMember]
    public IEnumerable<CorePoolDto> Entries { get; set; }
}
