/*
 * OneDrive storage message that is always typed with the GraphSdk protocol. It carries the source
 * and the credentials under the data member names "Source" and "StorageCredentials", and the
 * source goes through StringEncodedJsonConverter when read or written. WithAccount can replace the
 * credentials in place and returns the same instance, so it can be chained.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.onedrive.service;

[DataContract]
internal sealed class OneDriveStorageMessage : StorageMessage
{
    public OneDriveStorageMessage(string name,
        OneDriveStorageSourceMessage oneDriveStorageSource, OneDriveStorageCredentialsMessage oneDriveStorageCredentials) :
        base(name, new StorageTypeMessage(StorageProtocolType.GraphSdk))
    {
        OneDriveStorageSource = oneDriveStorageSource;
        OneDriveStorageCredentials = oneDriveStorageCredentials;
    }

    [DataMember(Name = "Source")]
    [JsonConverter(typeof(StringEncodedJsonConverter))]
    public OneDriveStorageSourceMessage OneDriveStorageSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public OneDriveStorageCredentialsMessage OneDriveStorageCredentials { get; set; }

    /// <summary>
    /// Takes the credentials from the account that 037 and 060 send beside the storage (its Credentials are JSON text).
    /// </summary>
    internal OneDriveStorageMessage WithAccount(string? accountMetadata)
    {
        // Blank metadata, metadata that deserializes to null, or an account with blank Credentials
        // all leave the existing OneDriveStorageCredentials unchanged.
        var account = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
        if (!string.IsNullOrWhiteSpace(account?.Credentials))
        {
            OneDriveStorageCredentials = JsonParser<OneDriveStorageCredentialsMessage>.Deserialize(account.Credentials);
        }

        return this;
    }
}
