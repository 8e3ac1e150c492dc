/*
 * Event-bus message pairing a storage identifier with an integer command; both members are
 * serialized.
 */
using jalridex.mdcs.file.operations;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RunEventBridgeTerraformScriptEvent : EventBusInternalMessage
{
    [DataMember]
    public string StorageId { get; set; }

    /// <summary>
    /// A plain int, with no range check or enum mapping here.
    /// </summary>
    [DataMember]
    public int TerraformCommand { get; set; }
}
