using System.Runtime.Serialization;
using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// A single file to discover again: the drive item as it was found, its drive and its owner.
/// </summary>
[DataContract]
public sealed class OneDriveFileDiscoveryDetails : FileDiscoveryDetails
{
    [DataMember] public DriveItem OneDriveItem { get; set; }
    [DataMember] public OneDriveOwner Owner { get; set; }
    [DataMember] public string DriveId { get; set; }
}
