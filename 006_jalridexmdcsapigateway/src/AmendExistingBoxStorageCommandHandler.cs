/*
 * Updates an existing Box storage in two stages. First the storage factory builds an updated
 * storage using the stored credentials. Then, only if the request carries a credentials file, the
 * file is deserialized and its values replace the credentials on the returned object. Name and
 * core pool fall back to the stored values when null, while the Box source fields come from the
 * request unchanged. A credentials file that fails JSON parsing ends in
 * FailedToUpdateStorageException.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;
using Newtonsoft.Json;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingBoxStorageCommandHandler : IRequestHandler<AmendExistingBoxStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IBoxStorageHelper _boxStorageHelper;

    public AmendExistingBoxStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory, 
        IBoxStorageHelper boxStorageHelper)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _boxStorageHelper = boxStorageHelper ?? throw new ArgumentNullException(nameof(boxStorageHelper));
    }

    public async Task<AmendExistingStorageCommandResponse> Handle(AmendExistingBoxStorageCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException when the existing storage is not a BoxStorage.
        var existingStorage = (BoxStorage)request.ExistingStorage;
        var customStorageParameters = request.StorageParameters;
        var managedAes = _managedAesFactory.CreateManagedAes();
        // FolderPath, UserName and GroupName are copied from the request without falling back to
        // the stored source, and UserId is set to an empty string on every update.
        var updatedStorage = _storageFactory.UpdateStorage(existingStorage.StorageType.VendorType,
            existingStorage.Id, customStorageParameters.Name ?? existingStorage.Name, new ScanConfig
            {
                CorePoolId = customStorageParameters.CorePoolId ?? existingStorage.ScanConfig.CorePoolId,
                NewFilesScanConfig = existingStorage.ScanConfig.NewFilesScanConfig,
                PostActionsScanConfig = existingStorage.ScanConfig.PostActionsScanConfig,
                ScanSchedules = existingStorage.ScanConfig.ScanSchedules
            }, existingStorage.StorageCredentials, new BoxSource
            {
                FolderPath = customStorageParameters.FolderPath,
                UserId = string.Empty,
                UserName = customStorageParameters.UserName,
                GroupName = customStorageParameters.GroupName
            });

        // With no credentials file, the stored credentials passed to UpdateStorage stay in place,
        // and the method returns without calling the deserializer.
        if (customStorageParameters.Credentials == null)
        {
            return new AmendExistingBoxStorageCommandResponse
            {
                Storage = updatedStorage
            };
        }

        BoxConfig boxConfig;
        
        // Only JsonException is translated into the localized update failure; any other exception
        // from the helper propagates unchanged.
        try
        {
            boxConfig = await _boxStorageHelper.DeserializeCredentialsFile(customStorageParameters.Credentials)
                .ConfigureAwait(false);
        } 
        catch (JsonException)
        {
            throw new FailedToUpdateStorageException(UiLocalizationKey.UpdateStorage.FailedInvalidCredentialsFile,
                UiLocalizationMessage.UpdateStorage.FailedInvalidCredentialsFile);
        }

        // The new credentials are assigned after UpdateStorage has run, so the factory only saw
        // the stored credentials. The client secret, passphrase and private key are encrypted to
        // Base64, while ClientId, EnterpriseId and the public key id are kept as plain text.
        updatedStorage.StorageCredentials = new BoxCredentials
            {
                ClientId = boxConfig.BoxAppSettings.ClientId,
                ClientSecret = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.ClientSecret),
                EnterpriseId = boxConfig.EnterpriseId,
                JwtPrivateKeyPassword = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.AppAuth.Passphrase),
                JwtPublicKeyId = boxConfig.BoxAppSettings.AppAuth.PublicKeyId,
                PrivateKey = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.AppAuth.PrivateKey), 
            };

        return new AmendExistingBoxStorageCommandResponse
        {
            Storage = updatedStorage
        };
    }
}
