/*
 * Response to an activation request. It carries an internal outcome code beside the base response
 * key and message.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ActivationDto : RestResponse
    {
        /// <summary>
        /// Hides the base Result. It is not a data member, so the outcome stays on the server.
        /// </summary>
        internal ResultType Result { get; init; }

        #region Public enums
        internal enum ResultType
        {
            Success,

            FailedToActivate,

            FailedToActivateDeploymentIdMalformed,

            FailedToActivateExpirationDateNotValid,

            FailedToActivateLicenseContentNotValid,

            FailedToActivateActivationKeyNotValid
        }
        #endregion
    }
}
