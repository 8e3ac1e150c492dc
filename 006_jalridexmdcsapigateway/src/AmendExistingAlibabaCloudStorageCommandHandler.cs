/*
 * Builds a replacement Alibaba Cloud storage from an existing storage and a partial set of new
 * parameters. Each field takes the request value when one is given and otherwise keeps the
 * existing storage's value. A new access key secret is encrypted with an AES helper made for this
 * call. The merged parts go to the storage factory with the existing vendor type, Id and ClientId,
 * so the result keeps the old storage's identity. The handler writes nothing itself and returns
 * the built Storage in the response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class AmendExistingAlibabaCloudStorageCommandHandler : IRequestHandler<AmendExistingAlibabaCloudStorageCommandRequest, AmendExistingStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public AmendExistingAlibabaCloudStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<AmendExistingStorageCommandResponse> Handle(AmendExistingAlibabaCloudStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked only here, before any work; the token is not consulted again.
        cancellationToken.ThrowIfCancellationRequested();

        // The cast throws InvalidCastException when the request carries a storage of another
        // vendor, so this request is only valid for Alibaba Cloud storages.
        var alibabaCloudStorage = (AlibabaCloudStorage)request.ExistingStorage;
        AlibabaCloudStorageParameters storageParameters = request.StorageParameters;

        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();

        // The ?? fallbacks treat only null as "keep": a null Name keeps the old name, but ""
        // replaces it with an empty name. Real-time, post-action and schedule settings are always
        // carried over; only CorePoolId can change. The secret is tested with IsNullOrWhiteSpace
        // instead, so a blank or whitespace secret keeps the stored value, passed through without
        // being encrypted again, and a new secret is stored as Base64 AES output. UseRamRole has
        // no fallback and always comes from the request.
        Storage storage = _storageFactory.UpdateStorage(alibabaCloudStorage.StorageType.VendorType,
                                                        alibabaCloudStorage.Id,
                                                        alibabaCloudStorage.ClientId,
                                                        storageParameters.Name ?? alibabaCloudStorage.Name,
                                                        new ScanConfig
                                                        {
                                                            RealTimeScanConfig = alibabaCloudStorage.ScanConfig.RealTimeScanConfig,
                                                            PostActionsScanConfig = alibabaCloudStorage.ScanConfig.PostActionsScanConfig,
                                                            CorePoolId = storageParameters.CorePoolId ?? alibabaCloudStorage.ScanConfig.CorePoolId,
                                                            ScanSchedules = alibabaCloudStorage.ScanConfig.ScanSchedules,
                                                        },
                                                        new AlibabaCloudCredentials
                                                        {
                                                            AccessKeyId = storageParameters.AccessKeyId ?? alibabaCloudStorage.StorageCredentials.AccessKeyId,
                                                            AccessKeySecret = !string.IsNullOrWhiteSpace(storageParameters.AccessKeySecret) ? managedAes.EncryptUtf8ToBase64(storageParameters.AccessKeySecret) : alibabaCloudStorage.StorageCredentials.AccessKeySecret,
                                                            Endpoint = storageParameters.Endpoint ?? alibabaCloudStorage.StorageCredentials.Endpoint,
                                                            UseRamRole = storageParameters.UseRamRole
                                                        },
                                                        new AlibabaCloudSource
                                                        {
                                                            BucketName = storageParameters.BucketName ?? alibabaCloudStorage.Source.BucketName,
                                                            FolderLocation = storageParameters.FolderLocation ?? alibabaCloudStorage.Source.FolderLocation
                                                        }
                                                       );

        // The work is synchronous, so FromResult wraps the Alibaba-specific response as the shared
        // AmendExistingStorageCommandResponse type.
        return Task.FromResult<AmendExistingStorageCommandResponse>(new AmendExistingAlibabaCloudStorageCommandResponse
        {
            Storage = storage
        });
    }
}
