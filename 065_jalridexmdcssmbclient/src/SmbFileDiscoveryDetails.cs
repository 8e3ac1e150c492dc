using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// A single SMB file to discover again, as it was found.
/// </summary>
[DataContract]
public sealed class SmbFileDiscoveryDetails : FileDiscoveryDetails
{
    [DataMember] public SmbFile File { get; set; }
}
