/*
 * Verification response in which FailedToCheckStorage marks a storage checker failure and Failed
 * marks a non-success reply to the verify RPC.
 */
using System.Runtime.Serialization;

using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class VerifySecurityChecklistCommandResponse: RestResponse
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
