/*
 * Outcome model for deleting a MetaDefender Core: a RestResponse with a result code and the
 * affected core and pool, both null when the core was not found.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public class DeleteMetaDefenderCoreCommandResponse : RestResponse
{
    /// <summary>
    /// Response Result enum
    /// <para>success/failedToDeleteMetaDefenderCoreServer/failedMetadefenderCoreNotFound/failedCorePoolNotFound/failedLastMdCoreFromPool</para>
    /// </summary>
    /// <example>success</example>
    internal ResultType Result { get; init; }

    internal MetaDefenderCore MetaDefenderCore { get; init; }
    internal CorePool CorePool { get; init; }

    public enum ResultType
    {
        Success,
        FailedToDeleteMetaDefenderCoreServer,
        FailedMetadefenderCoreNotFound,
        FailedCorePoolNotFound,
        /// <summary>
        /// The delete pipeline returns this when the pool query reports the core as its pool's last
        /// one, and no delete is attempted.
        /// </summary>
        FailedLastMdCoreFromPool,
    }
}
