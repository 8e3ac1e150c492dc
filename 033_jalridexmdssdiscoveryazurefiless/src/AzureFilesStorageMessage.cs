using System.Runtime.Serialization;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// The storage type is always AzureFiles.
    /// </summary>
    [DataContract]
    internal sealed class AzureFilesStorageMessage : StorageMessage
    {
        public AzureFilesStorageMessage(string name, ScanConfigMessage scanConfig,
            AzureFilesSourceMessage azureFilesSource, AzureFilesCredentialsMessage azureFilesCredentials) : base(name,
            scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.AzureFiles))
        {
            AzureFilesSource = azureFilesSource;
            AzureFilesCredentials = azureFilesCredentials;
        }

        /// <summary>
        /// The serialized names differ from the property names. Renaming a property keeps the wire
        /// format, but changing Name does not.
        /// </summary>
        [DataMember(Name = "Source")]
        public AzureFilesSourceMessage AzureFilesSource { get; set; }

        [DataMember(Name = "StorageCredentials")]
        public AzureFilesCredentialsMessage AzureFilesCredentials { get; set; }
    }
}
