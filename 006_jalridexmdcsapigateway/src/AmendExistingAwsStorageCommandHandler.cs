/*
 * Applies a partial update to an existing Amazon S3 storage: each request field that is not null
 * replaces the stored one, and a null field keeps the stored value. A new secret access key is
 * encrypted with an AES helper before validation. The merged credentials are then checked by the
 * S3 credentials validator, and only after that is the storage factory asked to build the updated
 * storage. A failed check throws FailedToUpdateStorageException, and nothing is built.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingAwsStorageCommandHandler : IRequestHandler<AmendExistingAwsStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IStorageFactory _storageFactory;
    private readonly IAmazonS3CredentialsValidator _amazonS3CredentialsValidator;
    public AmendExistingAwsStorageCommandHandler(IManagedAesFactory managedAesFactory, IStorageFactory storageFactory, 
        IAmazonS3CredentialsValidator amazonS3CredentialsValidator)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _amazonS3CredentialsValidator = amazonS3CredentialsValidator ?? throw new ArgumentNullException(nameof(amazonS3CredentialsValidator));
    }
    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingAwsStorageCommandRequest request, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The cast throws InvalidCastException when ExistingStorage is not an AwsSdkStorage, so
        // this handler works only for S3 storages.
        var existingStorage = (AwsSdkStorage)request.ExistingStorage;
        var customStorageParameters = request.StorageParameters;
        var managedAes = _managedAesFactory.CreateManagedAes();
        // UseIamRole is taken from the request as it stands and is not merged with the stored
        // flag, unlike the nullable fields below.
        var useIamRole = customStorageParameters.UseIamRole;
        var accessKeyId = customStorageParameters.AccessKeyId ?? existingStorage.StorageCredentials.AccessKeyId;
        // A null, empty or whitespace secret keeps the stored value. A non-blank one such as "abc"
        // is first encrypted to Base64, so the validator and the saved credentials receive the
        // same string.
        var secretAccessKey = !customStorageParameters.SecretAccessKey.IsNullOrWhiteSpace() ? 
            managedAes.EncryptUtf8ToBase64(customStorageParameters.SecretAccessKey) : existingStorage.StorageCredentials.SecretAccessKey;

        // Validation runs on the merged values. An update that only renames the storage is still
        // rejected if the stored keys fail the check.
        if (_amazonS3CredentialsValidator.AreCredentialsInvalid(useIamRole, accessKeyId, secretAccessKey))
        {
            throw new FailedToUpdateStorageException(UiLocalizationKey.UpdateStorage.FailedAccessKeyIdOrSecretKeyInvalid,
                UiLocalizationMessage.UpdateStorage.FailedAccessKeyIdOrSecretKeyInvalid);
        }

        // Only CorePoolId can change in the scan settings; the new-file, post-action and schedule
        // settings are copied from the stored storage. AssumeRoleArn comes from the request with
        // no fallback to the stored value.
        var updatedStorage = _storageFactory.UpdateStorage(existingStorage.StorageType.VendorType, existingStorage.Id, 
            customStorageParameters.Name ?? existingStorage.Name, new ScanConfig
            {
                NewFilesScanConfig = existingStorage.ScanConfig.NewFilesScanConfig,
                PostActionsScanConfig = existingStorage.ScanConfig.PostActionsScanConfig,
                CorePoolId = customStorageParameters.CorePoolId ?? existingStorage.ScanConfig.CorePoolId,
                ScanSchedules = existingStorage.ScanConfig.ScanSchedules
            }, new AmazonS3Credentials
            {
                AccessKeyId = accessKeyId,
                RegionEndpoint = customStorageParameters.RegionEndpoint ?? existingStorage.StorageCredentials.RegionEndpoint,
                SecretAccessKey = secretAccessKey,
                ServiceUrl = customStorageParameters.ServiceUrl ?? existingStorage.StorageCredentials.ServiceUrl,
                AssumeRoleArn = customStorageParameters.AssumeRoleArn,
                UseIamRole = useIamRole,
            }, new AmazonS3Source
            {
                BucketName = customStorageParameters.BucketName ?? existingStorage.Source.BucketName,
                FolderLocation = customStorageParameters.FolderLocation ?? existingStorage.Source.FolderLocation
            });

        // The cast to the base response type is needed because Task<T> is not covariant, so
        // Task.FromResult must produce the handler's declared result type.
        return Task.FromResult((AmendExistingStorageCommandResponse)new AmendExistingAwsStorageCommandResponse
        {
            Storage = updatedStorage
        });
    }
}
