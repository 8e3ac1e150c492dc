/*
 * Creates a new SMB-style storage after two checks: the share path must yield a URI, and the
 * requested vendor type must be one that IsStorageTypeCorrect accepts. The URI's host becomes the
 * server and its local path the share path. The password is encrypted to Base64 before the storage
 * factory builds the storage.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateSmbStorageCommandHandler : IRequestHandler<CreateSmbStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateSmbStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }
    public Task<CreateStorageCommandResponse> Handle(CreateSmbStorageCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;
        var uri = storageParameters.GetUriFromSharePath();

        // The URI check runs before the vendor type check, so a request failing both reports the
        // invalid path.
        if (uri == null)
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedInvalidPath,
                UiLocalizationMessage.AddStorage.FailedInvalidPath);
        }

        // The vendor type is read again from request.StorageParameters, which is the same object
        // as storageParameters.
        if (!IsStorageTypeCorrect(request.StorageParameters.StorageVendorType))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedInvalidStorageType,
                UiLocalizationMessage.AddStorage.FailedInvalidStorageType);
        }

        // The password is encrypted as sent, with no blank check, and User is stored as given.
        // CorePoolId is the only scan setting taken from the request.
        var storage = _storageFactory.CreateStorage(storageParameters.StorageVendorType,
            storageParameters.Name, new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId
            }, new SmbCredentials
            {
                Server = uri.Host,
                User = storageParameters.User,
                Password = managedAes.EncryptUtf8ToBase64(storageParameters.Password)
            }, new SmbSource
            {
                SharePath = uri.LocalPath
            });

        return Task.FromResult((CreateStorageCommandResponse)new CreateSmbStorageCommandResponse
        {
            Storage = storage
        });
    }

    /// <summary>
    /// Accepts only SmbCompatible and DellIsilon. Any other vendor type, such as AzureBlob, makes
    /// Handle throw with the FailedInvalidStorageType key.
    /// </summary>
    private static bool IsStorageTypeCorrect(StorageVendorType vendorType)
    {
        return vendorType == StorageVendorType.SmbCompatible || vendorType == StorageVendorType.DellIsilon;
    }
}
