/*
 * Pairs an operation type with the external logger configuration it applies to. Nothing here
 * requires Config to be non-null.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class ModifyExternalLoggerRpcEvent : EventBusInternalMessage
{
    [DataMember]
    public ExternalLoggerOperationType OperationType { get; set; }
    
    [DataMember] 
    public ExternalLoggerConfigRpcMessage Config { get; set; }
}
