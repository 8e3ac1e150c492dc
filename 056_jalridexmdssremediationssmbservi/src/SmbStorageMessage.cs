using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// An SMB storage as the central service sends it: the share in the storage's Source
/// (<c>{"SharePath": ...}</c>), the server and logon in the account's credentials
/// (<c>{"Host", "Port", "User", "Secret"}</c>).
/// </summary>
internal sealed class SmbStorageMessage : StorageMessage
{
    public SmbStorageMessage(string name, string id, string clientId, SmbSourceMessage smbSource, SmbCredentialsMessage smbCredentials)
        : base(name, id, clientId, new StorageTypeMessage(ProtocolType.Smb, (int)VendorType.SmbCompatible))
    {
        SmbSource = smbSource;
        SmbCredentials = smbCredentials;
    }

    public SmbSourceMessage SmbSource { get; }

    public SmbCredentialsMessage SmbCredentials { get; }

    public static SmbStorageMessage From(StorageMessage storage, AccountMessage account) =>
        storage as SmbStorageMessage ?? new SmbStorageMessage(storage.Name, storage.Id, storage.ClientId,
            JsonParser<SmbSourceMessage>.Deserialize(storage.Source) ?? throw new FailedToCreateMessagesException(),
            JsonParser<SmbCredentialsMessage>.Deserialize(account.Credentials) ?? throw new FailedToCreateMessagesException())
        {
            StorageType = storage.StorageType,
            Source = storage.Source,
            AccountId = storage.AccountId
        };

    /// <summary>
    /// An object path as 038 discovers it, relative to the folder the share path names after the share, as a path
    /// from the share root, which the SMB client opens.
    /// </summary>
    public string ToSharePath(string objectPath)
    {
        var sharePath = SmbSource.SharePath ?? string.Empty;
        var segments = sharePath.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);
        var folder = string.Join('/', segments.Skip(sharePath.Replace('\\', '/').StartsWith("//") ? 2 : 1));
        return PathHelper.PrefixPath(folder, objectPath);
    }

    /// <summary>
    /// The share for the SMB client, which keeps the password encrypted as stored storages do.
    /// </summary>
    public SmbStorage ToSmbStorage(IManagedAesFactory managedAesFactory) => new SmbCompatibleStorage
    {
        Name = Name,
        Source = new SmbSource { SharePath = SmbSource.SharePath },
        StorageCredentials = new SmbCredentials
        {
            Server = SmbCredentials.Host,
            User = SmbCredentials.User,
            Password = string.IsNullOrEmpty(SmbCredentials.Secret) ? SmbCredentials.Secret : managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(SmbCredentials.Secret)
        }
    };
}

internal sealed record SmbSourceMessage(string SharePath);

internal sealed record SmbCredentialsMessage(string Host, string Port, string User, string Secret);
