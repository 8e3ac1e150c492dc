/*
 * Amends an existing Google Cloud storage, optionally from a newly uploaded credentials file. The
 * file content is read through the credentials helper and parsed as a GoogleCloudConfig only to
 * check that it is valid. An invalid file that was actually supplied stops the update with a
 * localized FailedToUpdateStorageException before anything is built. The raw file text, not the
 * parsed object, is encrypted and stored as the credentials JSON. The storage is rebuilt through
 * the factory under the existing vendor type, Id and ClientId.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingGoogleCloudStorageCommandHandler : IRequestHandler<AmendExistingGoogleCloudStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly ICredentialsFileInputHelper _credentialsFileInputHelper;

    public AmendExistingGoogleCloudStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory, ICredentialsFileInputHelper credentialsFileInputHelper)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _credentialsFileInputHelper = credentialsFileInputHelper ?? throw new ArgumentNullException(nameof(credentialsFileInputHelper));
    }

    public async Task<AmendExistingStorageCommandResponse> Handle(AmendExistingGoogleCloudStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // The only cancellation check; the file read below is not given the token.
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException when the existing storage is not a GoogleCloudStorage.
        var googleCloudStorage = (GoogleCloudStorage)request.ExistingStorage;
        GoogleCloudStorageParameters storageParameters = request.StorageParameters;

        string? googleCloudFileContent = await _credentialsFileInputHelper.GetFileContent(storageParameters.Credentials).ConfigureAwait(false);
        GoogleCloudConfig? googleCloudConfig = JsonParser<GoogleCloudConfig>.Deserialize(googleCloudFileContent);

        // A null parse result is an error only when a credentials file was supplied; with no file,
        // the null result is tolerated and the update continues.
        if (googleCloudConfig == null && storageParameters.Credentials != null)
        {
            throw new FailedToUpdateStorageException(messageKey: UiLocalizationKey.UpdateStorage.FailedInvalidCredentialsFile, UiLocalizationMessage.UpdateStorage.FailedInvalidCredentialsFile);
        }

        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();

        // Name, BucketName and CorePoolId fall back to existing values on null, but FolderLocation
        // and UseAdc come straight from the request. The Json field holds the Base64 AES
        // encryption of the raw file text when that text is non-blank.
        Storage storage = _storageFactory.UpdateStorage(googleCloudStorage.StorageType.VendorType,
            googleCloudStorage.Id,
            googleCloudStorage.ClientId,
            storageParameters.Name ?? googleCloudStorage.Name,
            new ScanConfig
            {
                RealTimeScanConfig = googleCloudStorage.ScanConfig.RealTimeScanConfig,
                PostActionsScanConfig = googleCloudStorage.ScanConfig.PostActionsScanConfig,
                CorePoolId = storageParameters.CorePoolId ?? googleCloudStorage.ScanConfig.CorePoolId,
                ScanSchedules = googleCloudStorage.ScanConfig.ScanSchedules
            },
            new GoogleCloudCredentials
            {
                Json = !string.IsNullOrWhiteSpace(googleCloudFileContent) ? managedAes.EncryptUtf8ToBase64(googleCloudFileContent) : string.Empty,
                UseAdc = storageParameters.UseAdc
            },
            new GoogleCloudSource
            {
                BucketName = storageParameters.BucketName ?? googleCloudStorage.Source.BucketName,
                FolderLocation = storageParameters.FolderLocation
            }
        );

        return new AmendExistingGoogleCloudStorageCommandResponse
        {
            Storage = storage
        };
    }
}
