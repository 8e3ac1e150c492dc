/*
 * Applies a partial update to an existing OneDrive storage: null request fields keep the stored
 * values, and a non-blank client secret is encrypted and replaces the stored one. The storage
 * factory builds the updated storage, which is returned as a completed task.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingOneDriveStorageCommandHandler : IRequestHandler<AmendExistingOneDriveStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IStorageFactory _storageFactory;
    public AmendExistingOneDriveStorageCommandHandler(IManagedAesFactory managedAesFactory, IStorageFactory storageFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
    }

    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingOneDriveStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException when the existing storage is not a OneDriveStorage.
        var existingStorage = (OneDriveStorage)request.ExistingStorage;
        var customStorageParameters = request.StorageParameters;
        var managedAes = _managedAesFactory.CreateManagedAes();

        // Only CorePoolId can change in the scan settings. A whitespace-only ClientSecret keeps
        // the stored secret, and a non-blank one is encrypted to Base64. Group is taken from the
        // request without fallback, so a null Group is passed on as null instead of keeping the
        // stored group.
        var updatedStorage = _storageFactory.UpdateStorage(existingStorage.StorageType.VendorType,
            existingStorage.Id, customStorageParameters.Name ?? existingStorage.Name, new ScanConfig
            {
                NewFilesScanConfig = existingStorage.ScanConfig.NewFilesScanConfig,
                PostActionsScanConfig = existingStorage.ScanConfig.PostActionsScanConfig,
                CorePoolId = customStorageParameters.CorePoolId ?? existingStorage.ScanConfig.CorePoolId,
                ScanSchedules = existingStorage.ScanConfig.ScanSchedules
            }, new OneDriveCredentials
            {
                TenantId = customStorageParameters.TenantId ?? existingStorage.StorageCredentials.TenantId,
                ClientId = customStorageParameters.ClientId ?? existingStorage.StorageCredentials.ClientId,
                ClientSecret = !string.IsNullOrWhiteSpace(customStorageParameters.ClientSecret) ? managedAes.EncryptUtf8ToBase64(customStorageParameters.ClientSecret) 
                    : existingStorage.StorageCredentials.ClientSecret,
            }, new OneDriveSource
            {
                Group = customStorageParameters.Group
            });

        // The upcast is required because Task<T> is not covariant, so the completed task must
        // already be typed as the base response.
        return Task.FromResult((AmendExistingStorageCommandResponse)new AmendExistingOneDriveStorageCommandResponse
        {
            Storage = updatedStorage
        });
    }
}
