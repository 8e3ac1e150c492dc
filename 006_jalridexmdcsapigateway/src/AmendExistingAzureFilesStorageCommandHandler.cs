/*
 * Produces an amended Azure Files storage by merging optional new parameters over an existing
 * Azure Files storage. Account name, share name, folder location, display name and core pool fall
 * back to the existing values when the request leaves them null. A new account key is encrypted to
 * Base64 through a per-call AES helper; otherwise the existing stored key is reused. The storage
 * factory then rebuilds the object under the existing vendor type, Id and ClientId, and the result
 * is returned without being persisted here.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingAzureFilesStorageCommandHandler : IRequestHandler<AmendExistingAzureFilesStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public AmendExistingAzureFilesStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingAzureFilesStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Checked once up front; nothing after this point observes cancellation.
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException if ExistingStorage is not an AzureFilesStorage, so the
        // caller must pair this request with the matching storage type.
        var azureFilesStorage = (AzureFilesStorage)request.ExistingStorage;
        AzureFilesStorageParameters storageParameters = request.StorageParameters;

        // A helper is created for each call, even when no new account key is supplied and it goes
        // unused.
        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();

        // Example: a request with only AccountKey "k" and CorePoolId set yields a storage with the
        // old name, account, share and folder, the new pool, and AccountKey equal to the encrypted
        // Base64 form of "k". An empty-string AccountName is not null, so it replaces the stored
        // name, while a whitespace-only AccountKey is treated like no key and keeps the stored
        // one. The scan sub-settings other than CorePoolId are always taken from the existing
        // storage.
        Storage storage = _storageFactory.UpdateStorage(azureFilesStorage.StorageType.VendorType,
                                                        azureFilesStorage.Id,
                                                        azureFilesStorage.ClientId,
                                                        storageParameters.Name ?? azureFilesStorage.Name,
                                                        new ScanConfig
                                                                            {
                                                                                RealTimeScanConfig = azureFilesStorage.ScanConfig.RealTimeScanConfig,
                                                                                PostActionsScanConfig = azureFilesStorage.ScanConfig.PostActionsScanConfig,
                                                                                CorePoolId = storageParameters.CorePoolId ?? azureFilesStorage.ScanConfig.CorePoolId,
                                                                                ScanSchedules = azureFilesStorage.ScanConfig.ScanSchedules,
                                                                            },                                                    
                                                        new AzureFilesCredentials
                                                                                {
                                                                                    AccountName = storageParameters.AccountName ?? azureFilesStorage.StorageCredentials.AccountName,
                                                                                    AccountKey = !string.IsNullOrWhiteSpace(storageParameters.AccountKey) ? managedAes.EncryptUtf8ToBase64(storageParameters.AccountKey) : azureFilesStorage.StorageCredentials.AccountKey,
                                                                                    ShareName = storageParameters.ShareName ?? azureFilesStorage.StorageCredentials.ShareName
                                                                                },
                                                                new AzureFilesSource
                                                                                {
                                                                                    FolderLocation = storageParameters.FolderLocation ?? azureFilesStorage.Source.FolderLocation
                                                                                }
                                                       );

        // Returned as the shared base response type; the Azure Files subtype carries the rebuilt
        // storage.
        return Task.FromResult<AmendExistingStorageCommandResponse>(new AmendExistingAzureFilesStorageCommandResponse
        {
            Storage = storage
        });
    }
}
