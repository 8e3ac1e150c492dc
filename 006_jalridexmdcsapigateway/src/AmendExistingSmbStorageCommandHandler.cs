/*
 * Applies a partial update to an existing SMB storage. The request's share path must yield a URI:
 * its host becomes the server and its local path becomes the share path, so both are rebuilt from
 * the request on every update. User, name and core pool fall back to the stored values when null,
 * and a non-blank password is encrypted before it is stored.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingSmbStorageCommandHandler : IRequestHandler<AmendExistingSmbStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IStorageFactory _storageFactory;
    public AmendExistingSmbStorageCommandHandler(IManagedAesFactory managedAesFactory, IStorageFactory storageFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
    }

    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingSmbStorageCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException when the existing storage is not an SmbStorage.
        var existingStorage = (SmbStorage)request.ExistingStorage;
        var customStorageParameters = request.StorageParameters;
        // Parsing happens before the encryption helper is created, so a request without a usable
        // share path fails before any credentials are handled.
        var uri = customStorageParameters.GetUriFromSharePath();

        // A null URI rejects the whole update, even when only the name or password is being
        // changed.
        if (uri == null)
        {
            throw new FailedToUpdateStorageException(UiLocalizationKey.UpdateStorage.FailedSharePathUriMissing,
                UiLocalizationMessage.UpdateStorage.FailedSharePathUriMissing);
        }

        var managedAes = _managedAesFactory.CreateManagedAes();
        // Server and SharePath have no fallback to the stored values, since both come straight
        // from the URI. A whitespace-only password keeps the stored encrypted password.
        var updatedStorage = _storageFactory.UpdateStorage(existingStorage.StorageType.VendorType, 
            existingStorage.Id, customStorageParameters.Name ?? existingStorage.Name, new ScanConfig
            {
                NewFilesScanConfig = existingStorage.ScanConfig.NewFilesScanConfig,
                PostActionsScanConfig = existingStorage.ScanConfig.PostActionsScanConfig,
                CorePoolId = customStorageParameters.CorePoolId ?? existingStorage.ScanConfig.CorePoolId,
                ScanSchedules = existingStorage.ScanConfig.ScanSchedules
            }, new SmbCredentials
            {
                Server = uri.Host,
                User = customStorageParameters.User ?? existingStorage.StorageCredentials.User,
                Password = !string.IsNullOrWhiteSpace(customStorageParameters.Password) ? managedAes.EncryptUtf8ToBase64(customStorageParameters.Password) 
                    : existingStorage.StorageCredentials.Password
            }, new SmbSource
            {
                SharePath = uri.LocalPath
            });

        // The upcast gives Task.FromResult the base response type the handler interface declares.
        return Task.FromResult((AmendExistingStorageCommandResponse)new AmendExistingSmbStorageCommandResponse
        {
            Storage = updatedStorage
        });
    }
}
