using System.Runtime.Serialization;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

/// <summary>
/// Data contract for a storage location reached through the Amazon SDK; the serialized member names
/// are Source and StorageCredentials, not the property names.
/// </summary>
[DataContract]
internal sealed class AmazonSdkStorageMessage : StorageMessage
{
    public AmazonSdkStorageMessage(string id,
        ScanConfigMessage scanConfig,
        AmazonSdkSourceMessage amazonSdkStorageSource,
        AmazonSdkCredentialsMessage amazonSdkStorageCredentials)
        : base(id, scanConfig, new StorageTypeMessage(ProtocolType.AmazonSDK))
    {
        AmazonSdkStorageSource = amazonSdkStorageSource;
        AmazonSdkStorageCredentials = amazonSdkStorageCredentials;
    }

    /// <summary>
    /// Renaming this contract name changes the serialized form and breaks messages already stored
    /// or sent under it.
    /// </summary>
    [DataMember(Name = "Source")]
    public AmazonSdkSourceMessage AmazonSdkStorageSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public AmazonSdkCredentialsMessage AmazonSdkStorageCredentials { get; set; }
}
