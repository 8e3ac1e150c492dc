/*
 * Event-bus message holding one storage identifier, the only member DataContract serialization
 * includes.
 */
using jalridex.mdcs.file.operations;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RetrieveTerraformScriptRpcEvent : EventBusInternalMessage
{
    [DataMember]
    public string StorageId { get; set; }
}
