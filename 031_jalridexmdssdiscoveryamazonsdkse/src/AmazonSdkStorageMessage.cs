using System.Runtime.Serialization;
using jalridex.mdcs.amazon;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class AmazonSdkStorageMessage : StorageMessage
{
    /// <summary>
    /// The storage type is always Amazon S3 here, whatever else the caller passes.
    /// </summary>
    public AmazonSdkStorageMessage(string name, ScanConfigMessage scanConfig,
        AmazonSdkSourceMessage amazonSdkSource, AmazonSdkCredentialsMessage amazonSdkCredentials) :
        base(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.AmazonS3))
    {
        AmazonSdkSource = amazonSdkSource;
        AmazonSdkCredentials = amazonSdkCredentials;
    }

    /// <summary>
    /// The wire names Source and StorageCredentials differ from the property names, and incoming
    /// messages bind by the wire names.
    /// </summary>
    [DataMember(Name = "Source")]
    public AmazonSdkSourceMessage AmazonSdkSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public AmazonSdkCredentialsMessage AmazonSdkCredentials { get; set; }
}
