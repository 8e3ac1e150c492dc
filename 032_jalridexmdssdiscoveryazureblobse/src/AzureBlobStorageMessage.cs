using System.Runtime.Serialization;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.discovery.azureblob.service
{
    /// <summary>
    /// The storage type is fixed to AZURE_BLOB in the constructor, so callers only supply the name,
    /// scan config, source and credentials.
    /// </summary>
    internal sealed class AzureBlobStorageMessage : StorageMessage
    {
        public AzureBlobStorageMessage(string name, ScanConfigMessage scanConfig,
            AzureBlobSourceMessage azureBlobSource, AzureBlobCredentialsMessage azureBlobCredentials)
            : base(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.AZURE_BLOB))
        {
            AzureBlobSource = azureBlobSource;
            AzureBlobCredentials = azureBlobCredentials;
        }

        [DataMember(Name = "Source")]
        public AzureBlobSourceMessage AzureBlobSource { get; set; }

        [DataMember(Name = "StorageCredentials")]
        public AzureBlobCredentialsMessage AzureBlobCredentials { get; set; }
    }
}
