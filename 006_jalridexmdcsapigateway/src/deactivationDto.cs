/*
 * Response to a deactivation request. Its internal outcome covers success, general failure, a
 * malformed deployment id or NotFound, and is not serialized.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class DeactivationDto : RestResponse
    {
        internal ResultType Result { get; init; }

        #region Public enums
        internal enum ResultType
        {
            Success,

            FailedToDeactivate,

            FailedToDeactivateDeploymentIdMalformed,

            NotFound
        }
        #endregion
    }
}
