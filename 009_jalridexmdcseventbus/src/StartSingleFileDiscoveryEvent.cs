/*
 * Extends StartDiscoveryEvent's ScanId with a FileDetails value of type FileDiscoveryDetails.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class StartSingleFileDiscoveryEvent : StartDiscoveryEvent
{
    [DataMember(Name = "FileDetails")] public FileDiscoveryDetails FileDetails { get; set; }
}
