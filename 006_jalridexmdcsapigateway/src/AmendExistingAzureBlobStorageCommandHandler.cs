/*
 * Applies a partial update to an existing Azure Blob storage and returns the rebuilt storage as a
 * completed task, without awaiting anything. Each nullable request field replaces the stored value
 * only when it is not null. The client secret is re-encrypted only when a non-blank one is
 * supplied, and the storage factory builds the result from these merged values.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingAzureBlobStorageCommandHandler : IRequestHandler<AmendExistingAzureBlobStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IStorageFactory _storageFactory;

    public AmendExistingAzureBlobStorageCommandHandler(IManagedAesFactory managedAesFactory, IStorageFactory storageFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
    }

    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingAzureBlobStorageCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException when the existing storage is not an AzureBlobStorage.
        var existingStorage = (AzureBlobStorage)request.ExistingStorage;
        var customStorageParameters = request.StorageParameters;
        var managedAes = _managedAesFactory.CreateManagedAes();

        // Because ?? reacts only to null, an empty string in the request overwrites the stored
        // TenantId, StorageAccount, ClientId or Container. A whitespace-only ClientSecret such as
        // "   " keeps the stored secret, while a non-blank one is encrypted to Base64 before it is
        // stored. Scan settings other than CorePoolId are always copied from the stored storage.
        var updatedStorage = _storageFactory.UpdateStorage(existingStorage.StorageType.VendorType,
            existingStorage.Id, customStorageParameters.Name ?? existingStorage.Name, new ScanConfig
            {
                NewFilesScanConfig = existingStorage.ScanConfig.NewFilesScanConfig,
                PostActionsScanConfig = existingStorage.ScanConfig.PostActionsScanConfig,
                CorePoolId = customStorageParameters.CorePoolId ?? existingStorage.ScanConfig.CorePoolId,
                ScanSchedules = existingStorage.ScanConfig.ScanSchedules
            }, new AzureBlobCredentials
            {
                TenantId = customStorageParameters.TenantId ?? existingStorage.StorageCredentials.TenantId,
                StorageAccount = customStorageParameters.StorageAccount ?? existingStorage.StorageCredentials.StorageAccount,
                ClientId = customStorageParameters.ClientId ?? existingStorage.StorageCredentials.ClientId,
                ClientSecret = !string.IsNullOrWhiteSpace(customStorageParameters.ClientSecret) ? managedAes.EncryptUtf8ToBase64(customStorageParameters.ClientSecret) 
                    : existingStorage.StorageCredentials.ClientSecret,
            }, new AzureBlobSource
            {
                Container = customStorageParameters.Container ?? existingStorage.Source.Container
            });

        // The upcast lets Task.FromResult produce the declared Task of the base response type,
        // since Task<T> is not covariant.
        return Task.FromResult((AmendExistingStorageCommandResponse)new AmendExistingAzureBlobStorageCommandResponse
        {
            Storage = updatedStorage
        });
    }
}
