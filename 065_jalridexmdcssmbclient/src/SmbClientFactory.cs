/*
 * Turns a stored SMB storage into one SmbClient, which serves as both the discovery client and the
 * file client, after decrypting the storage password.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// Builds SMB clients for a storage; the stored password is encrypted and is decrypted here.
/// </summary>
public sealed class SmbClientFactory : ISmbClientFactory
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IFileApi _fileApi;
    private readonly ISmbApiRetryPolicyFactory _smbApiRetryPolicyFactory;

    public SmbClientFactory(IManagedAesFactory managedAesFactory, IFileApi fileApi, ISmbApiRetryPolicyFactory smbApiRetryPolicyFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        _smbApiRetryPolicyFactory = smbApiRetryPolicyFactory ?? throw new ArgumentNullException(nameof(smbApiRetryPolicyFactory));
    }

    public ISmbDiscoveryClient CreateSmbDiscoveryClient(SmbStorage smbStorage) => CreateClient(smbStorage);

    public ISmbFileClient CreateSmbFileClient(SmbStorage smbStorage) => CreateClient(smbStorage);

    private SmbClient CreateClient(SmbStorage smbStorage)
    {
        // A null storage throws before anything is decrypted.
        ArgumentNullException.ThrowIfNull(smbStorage);
        var password = smbStorage.StorageCredentials.Password;
        // A null or empty password is used as an empty string without calling the AES factory. Any
        // other value is base64 text that is decrypted to UTF-8.
        var decrypted = string.IsNullOrEmpty(password) ? string.Empty : _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(password);
        // Each client gets its own retry policy from the factory, while the file API instance is
        // shared by all of them.
        return new SmbClient(SmbShare.From(smbStorage, decrypted), _smbApiRetryPolicyFactory.CreateRetryPolicy(), _fileApi);
    }
}
