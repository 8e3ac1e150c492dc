/*
 * Holds the storage settings for the Amazon SDK protocol: the storage name, its source settings
 * and its account credentials. Create builds it from two JSON strings, and each of them carries a
 * nested JSON string of its own. The storage's Source is parsed as the source settings, and the
 * account's Credentials are parsed as the credentials.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class AmazonSdkStorageMessage : StorageMessage
{
    public AmazonSdkStorageMessage(string name,
        AmazonSdkSourceMessage amazonSdkSource, AmazonSdkCredentialsMessage amazonSdkCredentials) :
        base(name, new StorageTypeMessage(StorageProtocolType.AwsSdk))
    {
        AmazonSdkSource = amazonSdkSource;
        AmazonSdkCredentials = amazonSdkCredentials;
    }

    /// <summary>
    /// Builds the message from the storage (its Source is a JSON string) and the account (its
    /// Credentials are a JSON string) that the central discovery sends; null when either is unreadable.
    /// </summary>
    public static AmazonSdkStorageMessage? Create(string storageMetadata, string? accountMetadata)
    {
        try
        {
            var storage = JsonParser<GenericStorage>.Deserialize(storageMetadata);
            // A blank or whitespace account string leaves account null, so credentials is null and
            // Create returns null.
            var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
            var source = storage?.Source is null ? null : JsonParser<AmazonSdkSourceMessage>.Deserialize(storage.Source);
            var credentials = account?.Credentials is null ? null : JsonParser<AmazonSdkCredentialsMessage>.Deserialize(account.Credentials);
            return storage is null || source is null || credentials is null
                ? null
                : new AmazonSdkStorageMessage(storage.Name, source, credentials) { StorageType = storage.StorageType };
        }
        catch (Newtonsoft.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The serialized name "Source" differs from the property name.
    /// </summary>
    [DataMember(Name = "Source")]
    public AmazonSdkSourceMessage AmazonSdkSource { get; set; }

    /// <summary>
    /// The property is serialized as "StorageCredentials", not under its own name.
    /// </summary>
    [DataMember(Name = "StorageCredentials")]
    public AmazonSdkCredentialsMessage AmazonSdkCredentials { get; set; }
}
