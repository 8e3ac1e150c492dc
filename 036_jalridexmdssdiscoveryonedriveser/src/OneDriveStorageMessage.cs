using System.Runtime.Serialization;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Storage message for OneDrive, with its storage type always OneDrive.
/// </summary>
internal sealed class OneDriveStorageMessage : StorageMessage
{
    public OneDriveStorageMessage(string name, ScanConfigMessage scanConfig,
        OneDriveStorageSourceMessage oneDriveStorageSource, OneDriveStorageCredentialsMessage oneDriveStorageCredentials) :
        base(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.OneDrive))
    {
        OneDriveStorageSource = oneDriveStorageSource;
        OneDriveStorageCredentials = oneDriveStorageCredentials;
    }

    /// <summary>
    /// Serialized as "Source" and "StorageCredentials", so renaming these properties does not
    /// change the wire names.
    /// </summary>
    [DataMember(Name = "Source")] public OneDriveStorageSourceMessage OneDriveStorageSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public OneDriveStorageCredentialsMessage OneDriveStorageCredentials { get; set; }
}
