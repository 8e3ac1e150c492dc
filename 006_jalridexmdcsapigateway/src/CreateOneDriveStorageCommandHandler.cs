/*
 * Creates a new OneDrive storage from request parameters. The vendor type is fixed to OneDrive,
 * the scan configuration carries only the core pool id, and the client secret is encrypted to
 * Base64 before the storage factory builds the storage.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateOneDriveStorageCommandHandler : IRequestHandler<CreateOneDriveStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateOneDriveStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<CreateStorageCommandResponse> Handle(CreateOneDriveStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;
        // Tenant id, client id and group are passed on as sent, with no checks in this handler,
        // and the secret is encrypted without a blank check.
        var storage = _storageFactory.CreateStorage(StorageVendorType.OneDrive,
            storageParameters.Name, new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId
            }, new OneDriveCredentials
            {
                TenantId = storageParameters.TenantId,
                ClientId = storageParameters.ClientId,
                ClientSecret = managedAes.EncryptUtf8ToBase64(storageParameters.ClientSecret)
            }, new OneDriveSource
            {
                Group = storageParameters.Group
            });

        // The upcast is needed because Task<T> is not covariant.
        return Task.FromResult((CreateStorageCommandResponse)new CreateOneDriveStorageCommandResponse
        {
            Storage = storage
        });
    }
}
