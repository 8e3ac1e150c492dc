/*
 * Reply to an external logger change, with the resulting logger DTO. Result tells success from
 * several specific failures, such as not found, an unchanged configuration or too many
 * integrations. It is internal and not a DataMember, so it stays out of the data contract.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ModifyExternalLoggerCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            Failed,
            FailedToTestConfiguration,
            FailedSameConfiguration,
            FailedAlreadyEnabledDisabled,
            FailedNotFound,
            FailedNumberOfIntegrationsExceeded
        }
        internal ResultType Result { get; init; }
        [DataMember] internal ExternalLoggerConfigDto ExternalLogger { get; set; }
    }
}
