/*
 * Creates a new Azure Blob storage from request parameters. The vendor type is fixed to AzureBlob,
 * the scan configuration holds only the core pool id, and the client secret is encrypted to Base64
 * before it reaches the storage factory.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateAzureBlobStorageCommandHandler : IRequestHandler<CreateAzureBlobStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateAzureBlobStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<CreateStorageCommandResponse> Handle(CreateAzureBlobStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A fresh AES helper is created for each request and used here for a single encryption.
        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;
        // No field is checked in this handler: the values are passed to the factory as sent, and
        // the secret is encrypted without a blank check.
        var storage = _storageFactory.CreateStorage(StorageVendorType.AzureBlob, 
            storageParameters.Name, new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId
            }, new AzureBlobCredentials
            {
                TenantId = storageParameters.TenantId,
                StorageAccount = storageParameters.StorageAccount,
                ClientId = storageParameters.ClientId,
                ClientSecret = managedAes.EncryptUtf8ToBase64(storageParameters.ClientSecret),
            }, new AzureBlobSource
            {
               Container = storageParameters.Container
            });

        // The upcast gives Task.FromResult the base response type required by the handler
        // interface.
        return Task.FromResult((CreateStorageCommandResponse)new CreateBlobStorageCommandResponse
        {
            Storage = storage
        });
    }
}
