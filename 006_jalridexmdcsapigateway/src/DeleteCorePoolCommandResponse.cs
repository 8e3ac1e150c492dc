/*
 * Response to a delete-core-pool command. It holds an internal outcome code, the affected pool and
 * the shared REST response fields. The outcome code tells apart a missing pool, a pool in use and
 * a failure to remove its servers.
 */
using jalridex.mdcs.models;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class DeleteCorePoolCommandResponse : RestResponse
{
    internal enum ResultType
    {
        Success = 0,
        FailedCorePoolNotFound,
        FailedToDeleteCorePool,
        FailedCorePoolIsInUse,
        FailedToDeleteCorePoolCouldNotRemoveAssociatedServers
    }

    [ExcludeFromCodeCoverage]
    internal ResultType Result { get; init; }

    internal CorePool CorePool { get; init; }
}
