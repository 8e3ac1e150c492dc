using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents the discovery details of an Azure Blob file that is being discovered by the metascanner pipeline.
/// </summary>
[DataContract]
public sealed class AzureBlobFileDiscoveryDetails : FileDiscoveryDetails
{
    /// <summary>
    /// Gets or sets the Azure Blob file that is being processed by the metascanner pipeline.
    /// </summary>
    [DataMember]
    public AzureBlobFile AzureBlobFile { get; set; }
}
