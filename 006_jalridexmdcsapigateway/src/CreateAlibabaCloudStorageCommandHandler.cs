/*
 * Creates a new Alibaba Cloud storage object from request parameters. The vendor type is fixed to
 * AlibabaCloud, and only CorePoolId is set in the scan configuration, so every other scan setting
 * keeps its default. A non-blank access key secret is encrypted to Base64 with an AES helper made
 * for this call. The storage factory assigns identity, and the built storage is returned in the
 * response without being saved here.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class CreateAlibabaCloudStorageCommandHandler : IRequestHandler<CreateAlibabaCloudStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateAlibabaCloudStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<CreateStorageCommandResponse> Handle(CreateAlibabaCloudStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is honoured only before any work starts.
        cancellationToken.ThrowIfCancellationRequested();

        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();
        AlibabaCloudStorageParameters storageParameters = request.StorageParameters;

        // With StorageFactory, CreateStorage passes a new GUID string as the ClientId and leaves
        // Id null, so the returned storage has no Id yet. There is no existing value to fall back
        // on: a null or whitespace secret is stored as string.Empty rather than encrypted. The
        // other credential and source fields are copied as given, including nulls.
        Storage storage = _storageFactory.CreateStorage(StorageVendorType.AlibabaCloud,
                                                        storageParameters.Name,
                                                        new ScanConfig
                                                        {
                                                            CorePoolId = storageParameters.CorePoolId
                                                        },
                                                        new AlibabaCloudCredentials
                                                        {
                                                            AccessKeyId = storageParameters.AccessKeyId,
                                                            AccessKeySecret = !string.IsNullOrWhiteSpace(storageParameters.AccessKeySecret) ? managedAes.EncryptUtf8ToBase64(storageParameters.AccessKeySecret) : string.Empty,
                                                            Endpoint = storageParameters.Endpoint,
                                                            UseRamRole = storageParameters.UseRamRole
                                                        },
                                                        new AlibabaCloudSource
                                                        {
                                                            BucketName = storageParameters.BucketName,
                                                            FolderLocation = storageParameters.FolderLocation
                                                        }
                                                       );

        return Task.FromResult<CreateStorageCommandResponse>(new CreateAlibabaCloudStorageCommandResponse()
        {
            Storage = storage
        });
    }
}
