/*
 * Creates a new Amazon S3 storage from request parameters. The raw credentials are first checked
 * by the S3 credentials validator. The storage factory then builds the storage with a scan
 * configuration that carries a default file-tagging setup, and the created storage is returned as
 * a completed task.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateAwsStorageCommandHandler : IRequestHandler<CreateAwsStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IAmazonS3CredentialsValidator _amazonS3CredentialsValidator;
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    
    public CreateAwsStorageCommandHandler(IStorageFactory storageFactory, 
        IAmazonS3CredentialsValidator amazonS3CredentialsValidator, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _amazonS3CredentialsValidator = amazonS3CredentialsValidator ?? throw new ArgumentNullException(nameof(amazonS3CredentialsValidator));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<CreateStorageCommandResponse> Handle(CreateAwsStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storageParameters = request.StorageParameters;

        // Validation sees the key id and secret in plain text, as sent and before any encryption.
        // An invalid combination throws FailedToCreateStorageException, and no storage is built.
        if (_amazonS3CredentialsValidator.AreCredentialsInvalid(storageParameters.UseIamRole, storageParameters.AccessKeyId, storageParameters.SecretAccessKey))
        {
            throw new FailedToCreateStorageException(UiLocalizationKey.AddStorage.FailedAccessKeyIdOrSecretKeyInvalid,
                UiLocalizationMessage.AddStorage.FailedAccessKeyIdOrSecretKeyInvalid);
        }

        // The AES helper is created only after validation passes.
        var managedAes = _managedAesFactory.CreateManagedAes();
        
        // The vendor type comes from the request rather than being fixed, so this handler serves
        // whichever vendor type the request names. When UseIamRole is true, AccessKeyId and
        // SecretAccessKey are stored as empty strings and nothing is encrypted; otherwise the
        // secret is encrypted to Base64 and the key id is stored as sent.
        var storage = _storageFactory.CreateStorage(storageParameters.StorageVendorType, storageParameters.Name,
            new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId,
                PostActionsScanConfig = new PostActionsScanConfig
                {
                    FileTaggingConfig = FileTaggingConfig.CreateDefault()
                }
            }, new AmazonS3Credentials
            {
                ServiceUrl = storageParameters.ServiceUrl,
                AccessKeyId = storageParameters.UseIamRole ? string.Empty : storageParameters.AccessKeyId,
                RegionEndpoint = storageParameters.RegionEndpoint,
                SecretAccessKey = storageParameters.UseIamRole ? string.Empty : managedAes.EncryptUtf8ToBase64(storageParameters.SecretAccessKey),
                AssumeRoleArn = storageParameters.AssumeRoleArn,
                UseIamRole = storageParameters.UseIamRole,
            }, new AmazonS3Source
            {
                BucketName = storageParameters.BucketName,
                FolderLocation = storageParameters.FolderLocation
            });

        // The upcast is needed because Task<T> is not covariant.
        return Task.FromResult((CreateStorageCommandResponse)new CreateAwsStorageCommandResponse
        {
            Storage = storage
        });
    }
}
