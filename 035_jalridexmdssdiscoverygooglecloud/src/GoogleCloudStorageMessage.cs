using System.Runtime.Serialization;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class GoogleCloudStorageMessage : StorageMessage
{
    /// <summary>
    /// The storage type is always set to GoogleCloud here, so callers cannot pass a different
    /// protocol.
    /// </summary>
    public GoogleCloudStorageMessage(string name, ScanConfigMessage scanConfig, GoogleCloudSourceMessage googleCloudStorageSource, GoogleCloudCredentialsMessage googleCloudStorageCredentials)
        : base(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.GoogleCloud))
    {
        GoogleCloudStorageSource = googleCloudStorageSource;
        GoogleCloudStorageCredentials = googleCloudStorageCredentials;
    }
        
    /// <summary>
    /// The serialized names "Source" and "StorageCredentials" differ from the property names.
    /// Renaming a property leaves the serialized form unchanged.
    /// </summary>
    [DataMember(Name = "Source")] public GoogleCloudSourceMessage GoogleCloudStorageSource { get; set; }
        
    [DataMember(Name = "StorageCredentials")]
    public GoogleCloudCredentialsMessage GoogleCloudStorageCredentials { get; set; }
}
