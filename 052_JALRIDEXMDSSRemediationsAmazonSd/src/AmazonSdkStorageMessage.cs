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
    public AmazonSdkStorageMessage(string name, string id, string clientId,
        AmazonSdkSourceMessage amazonSdkStorageSource,
        AmazonSdkCredentialsMessage amazonSdkStorageCredentials)
        : base(name, id, clientId, new StorageTypeMessage(ProtocolType.AwsSdk, (int)VendorType.AmazonS3))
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

    /// <summary>
    /// The storage as the central service sends it (source JSON in <see cref="StorageMessage.Source"/>)
    /// with the account's credentials (JSON). An account without credentials (they could not be
    /// decrypted) fails as a missing account does.
    /// </summary>
    public static AmazonSdkStorageMessage From(StorageMessage storage, AccountMessage account) =>
        storage as AmazonSdkStorageMessage ?? new AmazonSdkStorageMessage(storage.Name, storage.Id, storage.ClientId,
            JsonParser<AmazonSdkSourceMessage>.Deserialize(storage.Source) ?? throw new FailedToCreateMessagesException(),
            JsonParser<AmazonSdkCredentialsMessage>.Deserialize(account.Credentials ?? throw new FailedToCreateMessagesException()) ?? throw new FailedToCreateMessagesException())
        {
            StorageType = storage.StorageType,
            Source = storage.Source,
            AccountId = storage.AccountId
        };
}
