/*
 * Pairs an ExternalLoggerOperationType with an ExternalLoggerConfigRpcMessage; both members are
 * serialized under their property names.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class ModifyExternalLoggerRpcEvent: EventBusInternalMessage
{
    [DataMember]
    public ExternalLoggerOperationType OperationType { get; set; }

    [DataMember]
    public ExternalLoggerConfigRpcMessage Config { get; set; }

}
