/*
 * Response for the enable-all request, holding a result code that separates storage check failures
 * from other failures, plus the storage.
 */
using System.Runtime.Serialization;

using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class EnableAllSecurityChecklistItemsCommandResponse: RestResponse
{
    internal enum ResultType
    {
        Success,
        FailedToCheckStorage,
        Failed,
    }
    
    internal ResultType Result { get; init; }
    internal Storage Storage { get; init; }
}
