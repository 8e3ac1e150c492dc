/*
 * Pairs a MetaDefenderCoreId with a complete FileDiscoveredEvent, so all of the discovered file's
 * fields travel nested inside it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class FileReadyForScanEvent : EventBusInternalMessage
{
    [DataMember(Name = "MetaDefenderCoreId")]
    public string MetaDefenderCoreId { get; set; }

    [DataMember(Name = "FileDiscoveredEvent")]
    public FileDiscoveredEvent FileDiscoveredEvent { get; set; }

}
