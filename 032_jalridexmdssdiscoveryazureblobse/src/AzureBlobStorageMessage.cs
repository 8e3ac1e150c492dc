/*
 * Parses Azure Blob storage settings into a StorageMessage that carries the parsed source and
 * credentials alongside the base name and storage type. Create deserializes four JSON strings: the
 * storage, the optional account, the storage's Source string, and the account's Credentials
 * string. It returns a message only when the storage, source and credentials all parse. The two
 * extra properties are serialized under the names "Source" and "StorageCredentials".
 */
using System.Runtime.Serialization;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class AzureBlobStorageMessage : StorageMessage
    {
        /// <summary>
        /// The constructor always gives the base an AzureBlobSdk storage type; Create then
        /// overwrites StorageType with the value read from the storage JSON.
        /// </summary>
        public AzureBlobStorageMessage(string name,
            AzureBlobSourceMessage azureBlobSource, AzureBlobCredentialsMessage azureBlobCredentials)
            : base(name, new StorageTypeMessage(StorageProtocolType.AzureBlobSdk))
        {
            AzureBlobSource = azureBlobSource;
            AzureBlobCredentials = azureBlobCredentials;
        }

        /// <summary>
        /// Builds the message from the storage (its Source is a JSON string) and the account (its
        /// Credentials are a JSON string) that the central discovery sends; null when either is unreadable.
        /// </summary>
        public static AzureBlobStorageMessage? Create(string storageMetadata, string? accountMetadata)
        {
            try
            {
                var storage = JsonParser<GenericStorage>.Deserialize(storageMetadata);
                // A blank or whitespace account string leaves account null, so credentials stay
                // null and Create returns null.
                var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
                var source = storage?.Source is null ? null : JsonParser<AzureBlobSourceMessage>.Deserialize(storage.Source);
                var credentials = account?.Credentials is null ? null : JsonParser<AzureBlobCredentialsMessage>.Deserialize(account.Credentials);
                return storage is null || source is null || credentials is null
                    ? null
                    : new AzureBlobStorageMessage(storage.Name, source, credentials) { StorageType = storage.StorageType };
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // Only Newtonsoft JSON errors become null; any other exception propagates to the
                // caller.
                return null;
            }
        }

        [DataMember(Name = "Source")]
        public AzureBlobSourceMessage AzureBlobSource { get; set; }

        [DataMember(Name = "StorageCredentials")]
        public AzureBlobCredentialsMessage AzureBlobCredentials { get; set; }
    }
}
