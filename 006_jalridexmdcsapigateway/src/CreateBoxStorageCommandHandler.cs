/*
 * Creates a new Box storage from an uploaded credentials file. The Box helper deserializes the
 * file into a BoxConfig, and ValidateBoxConfig checks it for empty required values. The storage
 * factory then builds the storage, with the secret parts of the config encrypted. Parse failures
 * are logged and, like validation failures, surface as FailedToCreateStorageException carrying a
 * localized key and message.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;
using Newtonsoft.Json;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateBoxStorageCommandHandler : IRequestHandler<CreateBoxStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IBoxStorageHelper _boxStorageHelper;

    public CreateBoxStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory, IBoxStorageHelper boxStorageHelper)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _boxStorageHelper = boxStorageHelper ?? throw new ArgumentNullException(nameof(boxStorageHelper));
    }

    public async Task<CreateStorageCommandResponse> Handle(CreateBoxStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;
        BoxConfig boxConfig;

        // Only JsonException is caught here. It is logged under the add-storage controller logger
        // before being replaced by the localized failure, so the original cause survives only in
        // the log.
        try
        {
            boxConfig = await _boxStorageHelper.DeserializeCredentialsFile(storageParameters.Credentials)
                .ConfigureAwait(false);
        } 
        catch (JsonException e)
        {
            ServiceLogger.LogException(LoggerName.AddStorageRestController, e);
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedCannotDeserializeCredentialsFile,
                UiLocalizationMessage.AddStorage.FailedCannotDeserializeCredentialsFile);
        }

        // Validation runs before any encryption or factory call, so an incomplete file creates
        // nothing.
        ValidateBoxConfig(boxConfig);

        // ClientSecret, Passphrase (stored as JwtPrivateKeyPassword) and PrivateKey are encrypted
        // to Base64, while ClientId, EnterpriseId and PublicKeyId are stored as plain text. The
        // BoxSource fields come from the request parameters, not from the file, and UserId is not
        // set here.
        var storage = _storageFactory.CreateStorage(StorageVendorType.Box,
            storageParameters.Name, new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId
            }, new BoxCredentials
            {
                ClientId = boxConfig.BoxAppSettings.ClientId,
                ClientSecret = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.ClientSecret),
                EnterpriseId = boxConfig.EnterpriseId,
                JwtPrivateKeyPassword = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.AppAuth.Passphrase),
                JwtPublicKeyId = boxConfig.BoxAppSettings.AppAuth.PublicKeyId,
                PrivateKey = managedAes.EncryptUtf8ToBase64(boxConfig.BoxAppSettings.AppAuth.PrivateKey),
            }, new BoxSource
            {
                FolderPath = storageParameters.FolderPath,
                UserName = storageParameters.UserName,
                GroupName = storageParameters.GroupName
            });

        return new CreateBoxStorageCommandResponse
        {
            Storage = storage
        };
    }

    /// <summary>
    /// Checks six required values in a fixed order and throws on the first one that is null, empty
    /// or whitespace. A file missing both EnterpriseId and ClientId therefore reports only the
    /// enterprise id error. For example, a config with EnterpriseId and ClientId filled but
    /// ClientSecret set to "  " passes the first two checks and fails on the third.
    /// </summary>
    private static void ValidateBoxConfig(BoxConfig boxConfig)
    {
        if (string.IsNullOrWhiteSpace(boxConfig.EnterpriseId))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedEnterpriseIdIsEmpty, 
                UiLocalizationMessage.AddStorage.FailedEnterpriseIdIsEmpty);
        }

        if (string.IsNullOrWhiteSpace(boxConfig.BoxAppSettings.ClientId))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedClientIdIsEmpty,
                UiLocalizationMessage.AddStorage.FailedClientIdIsEmpty);
        }

        if (string.IsNullOrWhiteSpace(boxConfig.BoxAppSettings.ClientSecret))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedClientSecretIsEmpty,
                UiLocalizationMessage.AddStorage.FailedClientSecretIsEmpty);
        }

        if (string.IsNullOrWhiteSpace(boxConfig.BoxAppSettings.AppAuth.Passphrase))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedPassphraseIsEmpty,
                UiLocalizationMessage.AddStorage.FailedPassphraseIsEmpty);
        }

        if (string.IsNullOrWhiteSpace(boxConfig.BoxAppSettings.AppAuth.PublicKeyId))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedPublicKeyIdIsEmpty,
                UiLocalizationMessage.AddStorage.FailedPublicKeyIdIsEmpty);
        }

        if (string.IsNullOrWhiteSpace(boxConfig.BoxAppSettings.AppAuth.PrivateKey))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedPrivateKeyIsEmpty,
                UiLocalizationMessage.AddStorage.FailedPrivateKeyIsEmpty);
        }
    }
}
