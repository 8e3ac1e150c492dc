/*
 * Reply to an external logger modification, carrying a result code and a configuration.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class ModifyExternalLoggerRpcResponse : RpcResponse
{
    [DataContract]
    public enum ResultType
    {
        [EnumMember]
        Success,
        [EnumMember]
        Failed,
        [EnumMember]
        FailedToTestConfiguration,
        [EnumMember]
        FailedSameConfiguration,
        [EnumMember]
        FailedAlreadyEnabledDisabled,
        [EnumMember]
        FailedNotFound,
        [EnumMember]
        FailedNumberOfIntegrationsExceeded,
    }

    [DataMember]
    public ResultType Result { get; set; }

    [DataMember]
    public ExternalLoggerConfigRpcMessage Config { get; set; }
}
