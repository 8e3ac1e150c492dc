using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateStorageCommandResponse : RestResponse
    {
        /// <summary>
        /// Each failure gets its own value so the caller can give a precise message, including a
        /// storage type mismatch and an empty core pool.
        /// </summary>
        internal enum ResultType
        {
            Success,
            FailedStorageNotFound,
            FailedToTestStorage,
            FailedToUpdateStorage,
            FailedWrongStorageType,
            FailedAssociatedCorePoolIsEmpty,
        }

        internal UpdateStorageCommandResponse.ResultType Result { get; init; }

        internal Storage? Storage { get; init; }

        /// <summary>
        /// The storage as it was before the update, kept so the change can be compared or audited
        /// against the new value.
        /// </summary>
        internal Storage OldStorage { get; init; }
    }
}
