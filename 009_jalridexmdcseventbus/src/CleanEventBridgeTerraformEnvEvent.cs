/*
 * Event-bus message carrying one storage identifier; DataContract serialization includes only the
 * DataMember-marked StorageId.
 */
using jalridex.mdcs.file.operations;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class CleanEventBridgeTerraformEnvEvent : EventBusInternalMessage
{
    [DataMember]
    public string StorageId { get; set; }
}
