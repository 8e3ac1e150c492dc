/*
 * Message describing an Azure Files storage, serialized by data contract, that can swap in an
 * account's credentials and tie them to the share named in its source.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.azurefiles.service
{
    [DataContract]
    internal sealed class AzureFilesStorageMessage : StorageMessage
    {
        /// <summary>
        /// Every instance built here carries the AzureFilesSdk protocol type.
        /// </summary>
        public AzureFilesStorageMessage(string name,
            AzureFilesSourceMessage azureFilesSource, AzureFilesCredentialsMessage azureFilesCredentials) : base(name,
            new StorageTypeMessage(StorageProtocolType.AzureFilesSdk))
        {
            AzureFilesSource = azureFilesSource;
            AzureFilesCredentials = azureFilesCredentials;
        }

        /// <summary>
        /// Serialized under the name Source, as JSON text inside a string, through
        /// StringEncodedJsonConverter.
        /// </summary>
        [DataMember(Name = "Source")]
        [JsonConverter(typeof(StringEncodedJsonConverter))]
        public AzureFilesSourceMessage AzureFilesSource { get; set; }

        [DataMember(Name = "StorageCredentials")]
        public AzureFilesCredentialsMessage AzureFilesCredentials { get; set; }

        /// <summary>
        /// Takes the credentials from the account that 037 and 060 send beside the storage (its Credentials
        /// are JSON text, {AccountName, AccountKey}); the share is always the one named in the storage's source.
        /// </summary>
        internal AzureFilesStorageMessage WithAccount(string? accountMetadata)
        {
            // Blank metadata, or an account whose Credentials are blank, leaves the existing
            // credentials in place.
            var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
            if (!string.IsNullOrWhiteSpace(account?.Credentials))
            {
                AzureFilesCredentials = JsonParser<AzureFilesCredentialsMessage>.Deserialize(account.Credentials);
            }

            // The share name is overwritten even when the credentials came from the account, and
            // becomes empty when the source or its share name is null.
            if (AzureFilesCredentials is not null)
            {
                AzureFilesCredentials.ShareName = AzureFilesSource?.ShareName ?? string.Empty;
            }

            // Changes this instance and returns it, so the call can be chained.
            return this;
        }
    }
}
