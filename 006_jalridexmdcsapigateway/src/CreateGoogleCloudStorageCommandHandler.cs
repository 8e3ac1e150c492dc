/*
 * Handles the MediatR command that builds a Google Cloud storage from the request parameters. It
 * first reads the uploaded credentials file to text and checks that the text deserializes as a
 * Google Cloud config. It then encrypts that text to Base64 with a fresh managed AES instance.
 * Finally it passes the encrypted text, name, core pool, ADC flag, bucket and folder to the
 * storage factory under the GoogleCloud vendor type.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdcs.models;

using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class CreateGoogleCloudStorageCommandHandler : IRequestHandler<CreateGoogleCloudStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly ICredentialsFileInputHelper _credentialsFileInputHelper;

    public CreateGoogleCloudStorageCommandHandler(
        IStorageFactory storageFactory,
        IManagedAesFactory managedAesFactory,
        ICredentialsFileInputHelper credentialsFileInputHelper)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _credentialsFileInputHelper = credentialsFileInputHelper ?? throw new ArgumentNullException(nameof(credentialsFileInputHelper));
    }

    /// <inheritdoc cref="IRequestHandler{TRequest, TResponse}.Handle(TRequest, CancellationToken)"/>
    public async Task<CreateStorageCommandResponse> Handle(CreateGoogleCloudStorageCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;

        // A missing file yields an empty string; the parameter validation allows a missing file
        // only when UseAdc is true.
        var credentialsFileContentAsString = await _credentialsFileInputHelper.GetFileContent(storageParameters.Credentials)
            .ConfigureAwait(false);
        // The parsed config is used only for the null check below; the raw file text is what gets
        // stored.
        var config = JsonParser<GoogleCloudConfig>.Deserialize(credentialsFileContentAsString);

        // A null config is rejected only when a file was uploaded, so a request without a file
        // never raises this error, even if parsing empty text gives null.
        if (config == null && storageParameters.Credentials != null)
        {
            throw new FailedToCreateStorageException(
                UiLocalizationKey.AddStorage.FailedCannotDeserializeCredentialsFile,
                UiLocalizationMessage.AddStorage.FailedCannotDeserializeCredentialsFile);
        }

        var storage = _storageFactory.CreateStorage(
            StorageVendorType.GoogleCloud,
            storageParameters.Name,
            new ScanConfig { CorePoolId = storageParameters.CorePoolId },
            new GoogleCloudCredentials
            {
                Json = string.IsNullOrWhiteSpace(credentialsFileContentAsString)
                    ? string.Empty
                    : managedAes.EncryptUtf8ToBase64(credentialsFileContentAsString),
                UseAdc = storageParameters.UseAdc
            },
            new GoogleCloudSource
            {
                BucketName = storageParameters.BucketName,
                FolderLocation = storageParameters.FolderLocation
            });

        return new CreateGoogleCloudStorageCommandResponse
        {
            Storage = storage
        };
    }
}
