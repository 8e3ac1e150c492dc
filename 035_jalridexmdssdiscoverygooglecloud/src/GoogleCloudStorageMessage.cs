/*
 * Storage message for the Google Cloud SDK protocol. It carries the source and the credentials
 * under the serialized names Source and StorageCredentials, and WithAccount can replace the
 * credentials afterwards.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.googlecloud.service;

[DataContract]
internal sealed class GoogleCloudStorageMessage : StorageMessage
{
    public GoogleCloudStorageMessage(string name, GoogleCloudSourceMessage googleCloudStorageSource, GoogleCloudCredentialsMessage googleCloudStorageCredentials)
        : base(name, new StorageTypeMessage(StorageProtocolType.GoogleCloudSdk))
    {
        GoogleCloudStorageSource = googleCloudStorageSource;
        GoogleCloudStorageCredentials = googleCloudStorageCredentials;
    }
        
    [DataMember(Name = "Source")]
    [JsonConverter(typeof(StringEncodedJsonConverter))]
    public GoogleCloudSourceMessage GoogleCloudStorageSource { get; set; }
        
    [DataMember(Name = "StorageCredentials")]
    public GoogleCloudCredentialsMessage GoogleCloudStorageCredentials { get; set; }

    /// <summary>
    /// Takes the credentials from the account that 037 and 060 send beside the storage (its Credentials are JSON text).
    /// </summary>
    internal GoogleCloudStorageMessage WithAccount(string? accountMetadata)
    {
        // Blank or whitespace metadata yields no account, which leaves the current credentials
        // untouched.
        var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
        if (!string.IsNullOrWhiteSpace(account?.Credentials))
        {
            // Credentials are replaced only when the account carries non-blank Credentials text,
            // which is parsed as a GoogleCloudCredentialsMessage.
            GoogleCloudStorageCredentials = JsonParser<GoogleCloudCredentialsMessage>.Deserialize(account.Credentials);
        }

        // Returns the same, now changed, instance, so the call can be chained after the
        // constructor.
        return this;
    }
}
