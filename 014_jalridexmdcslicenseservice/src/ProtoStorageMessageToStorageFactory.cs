/*
 * The request is turned into a Storage in two steps: a switch on the vendor enum picks the
 * concrete type, then the shared Name is copied onto it. StorageLicensingService passes the result
 * to the user licenser for counting.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

public interface IProtoStorageMessageToStorageFactory
{
    Storage Create(CountUsersForNewStorageRequest request);
}

/// <summary>
/// Turns the storage sent for a user count into its model; only Box storages carry what counting
/// needs (credentials and source), the other vendors count as one user per storage.
/// </summary>
public sealed class ProtoStorageMessageToStorageFactory : IProtoStorageMessageToStorageFactory
{
    public Storage Create(CountUsersForNewStorageRequest request)
    {
        // Each vendor listed maps to its own storage type. A value not listed here throws
        // ArgumentOutOfRangeException carrying that value.
        Storage storage = request.StorageVendorType switch
        {
            StorageVendorTypeMessage.Box => CreateBoxStorage(request.BoxStorage),
            StorageVendorTypeMessage.AmazonS3 => new AmazonS3Storage(),
            StorageVendorTypeMessage.S3Compatible => new S3CompatibleStorage(),
            StorageVendorTypeMessage.OneDrive => new OneDriveStorage(),
            StorageVendorTypeMessage.DellIsilon => new DellIsilonStorage(),
            StorageVendorTypeMessage.SmbCompatible => new SmbCompatibleStorage(),
            StorageVendorTypeMessage.AzureFiles => new AzureFilesStorage(),
            StorageVendorTypeMessage.AzureBlob => new AzureBlobStorage(),
            StorageVendorTypeMessage.AlibabaCloud => new AlibabaCloudStorage(),
            StorageVendorTypeMessage.GoogleCloud => new GoogleCloudStorage(),
            _ => throw new ArgumentOutOfRangeException(nameof(request), request.StorageVendorType, null)
        };
        // Set after the switch, so every vendor keeps the name sent in the request.
        storage.Name = request.Name;
        return storage;
    }

    /// <summary>
    /// Null-conditional access means a missing Box message, or missing parts of it, still yields a
    /// BoxStorage. Its credentials and source objects always exist, with null fields where the
    /// message had none.
    /// </summary>
    private static BoxStorage CreateBoxStorage(CountUsersForNewStorageRequest.Types.BoxStorageMessage? box) => new()
    {
        StorageCredentials = new BoxCredentials
        {
            ClientId = box?.BoxCredentials?.ClientId,
            ClientSecret = box?.BoxCredentials?.ClientSecret,
            EnterpriseId = box?.BoxCredentials?.EnterpriseId,
            PrivateKey = box?.BoxCredentials?.PrivateKey,
            JwtPrivateKeyPassword = box?.BoxCredentials?.JwtPrivateKeyPassword,
            JwtPublicKeyId = box?.BoxCredentials?.JwtPublicKeyId,
        },
        Source = new BoxSource
        {
            UserName = box?.BoxSource?.UserName,
            UserId = box?.BoxSource?.UserId,
            FolderPath = box?.BoxSource?.FolderPath,
            GroupName = box?.BoxSource?.GroupName,
        },
    };
}
