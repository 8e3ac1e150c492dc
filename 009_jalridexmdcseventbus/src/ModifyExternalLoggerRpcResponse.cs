/*
 * RPC reply to an external logger change, returning the resulting configuration. Its own Result
 * uses the nested enum, which spells out each failure reason, and it hides the inherited
 * RpcResponse.Result.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class ModifyExternalLoggerRpcResponse : RpcResponse
    {
        /// <summary>
        /// Code that holds this reply typed as RpcResponse sees the base Result, not this one.
        /// </summary>
        [DataMember]
        public ResultType Result { get; set; }
        [DataMember]
        public ExternalLoggerConfigRpcMessage Config { get; set; }

        [DataContract]
        public enum ResultType
        {
            [EnumMember]
            Success = 0,
            [EnumMember]
            Failed = 1,
            [EnumMember]
            FailedToTestConfiguration = 2,
            [EnumMember]
            FailedSameConfiguration = 3,
            [EnumMember]
            FailedAlreadyEnabledDisabled = 4,
            [EnumMember]
            FailedNotFound = 5,
            [EnumMember]
            FailedNumberOfIntegrationsExceeded = 6,
        }
    }
}
