/*
 * Response to an update-core-pool command: an internal outcome code, the updated pool and the
 * shared REST response fields.
 */
using jalridex.mdcs.models;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class UpdateCorePoolCommandResponse : RestResponse
{
    internal enum ResultType
    {
        /// <summary>
        /// Success is pinned to 0, so a response whose Result is never set reads as Success.
        /// </summary>
        Success = 0,
        FailedToUpdateCorePool,
        FailedToUpdateCorePoolNameAlreadyExists,
    }

    [ExcludeFromCodeCoverage]
    internal ResultType Result { get; init; }

    internal CorePool CorePool { get; init; }
}
