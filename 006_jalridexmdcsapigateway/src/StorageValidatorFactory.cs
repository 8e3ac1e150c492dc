/*
 * Picks a connection validator for a storage by its runtime type and builds it from the client and
 * request factories for that platform. The constructor only stores the injected factories. Each
 * Create method passes the factories its validator needs, along with the storage, its credentials
 * or its source. CreateStorageValidator is the single entry point that dispatches on type; the
 * typed methods can also be called directly.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class StorageValidatorFactory : IStorageValidatorFactory
    {
        /// <summary>
        /// One group of factories per platform: Amazon, Graph (drive, drive item, group and user
        /// requests), SMB, Azure Blob and Box. None of them are null-checked here.
        /// </summary>
        private readonly IAmazonClientFactory _amazonClientFactory;
        private readonly IAmazonResponseHelperFactory _amazonResponseHelperFactory;
        private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;
        private readonly IDriveRequestsFactory _driveRequestsFactory;
        private readonly IGroupsRequestsFactory _groupsRequestsFactory;
        private readonly IUsersRequestsFactory _usersRequestsFactory;
        private readonly IGraphServiceClientFactory _graphServiceClientFactory;
        private readonly ISmbClientFactory _smbClientFactory;
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;
        private readonly IAzureBlobClientValidatorService _azureBlobClientValidatorService;
        private readonly IBoxValidatorFactory _boxValidatorFactory;
        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;

        public StorageValidatorFactory(IAmazonClientFactory amazonClientFactory, IAmazonResponseHelperFactory amazonResponseHelperFactory,
            IDriveItemsRequestsFactory driveItemsRequestsFactory, IDriveRequestsFactory driveRequestsFactory,
            IGroupsRequestsFactory groupsRequestsFactory, IUsersRequestsFactory usersRequestsFactory,
            IGraphServiceClientFactory graphServiceClientFactory, ISmbClientFactory smbClientFactory,
            IAzureBlobClientFactory azureBlobClientFactory, IAzureBlobRequestsFactory azureBlobRequestsFactory,
            IAzureBlobClientValidatorService azureBlobClientValidatorService, IBoxValidatorFactory boxValidatorFactory,
            IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
        {
            _amazonClientFactory = amazonClientFactory;
            _amazonResponseHelperFactory = amazonResponseHelperFactory;
            _driveItemsRequestsFactory = driveItemsRequestsFactory;
            _driveRequestsFactory = driveRequestsFactory;
            _groupsRequestsFactory = groupsRequestsFactory;
            _usersRequestsFactory = usersRequestsFactory;
            _graphServiceClientFactory = graphServiceClientFactory;
            _smbClientFactory = smbClientFactory;
            _azureBlobClientFactory = azureBlobClientFactory;
            _azureBlobRequestsFactory = azureBlobRequestsFactory;
            _azureBlobClientValidatorService = azureBlobClientValidatorService;
            _boxValidatorFactory = boxValidatorFactory;
            _boxClientFactory = boxClientFactory;
            _boxRequestsFactory = boxRequestsFactory;
        }

        /// <summary>
        /// The first matching arm wins, so the order matters only where these storage types derive
        /// from one another. Any type without an arm, including null, falls to the discard and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public IStorageValidator CreateStorageValidator(Storage storage) => storage switch
        {
            AwsSdkStorage aws => CreateAwsSdkValidator(aws),
            OneDriveStorage oneDrive => CreateOneDriveValidator(oneDrive),
            BoxStorage box => CreateBoxValidator(box),
            SmbStorage smb => CreateSmbValidator(smb),
            AzureBlobStorage blob => CreateAzureBlobValidator(blob),
            _ => throw new ArgumentOutOfRangeException(nameof(storage))
        };

        /// <summary>
        /// The S3 client is created eagerly from the storage credentials when the validator is
        /// built. The token is passed only to that client creation, and the dispatcher above always
        /// leaves it at its default.
        /// </summary>
        public IStorageValidator CreateAwsSdkValidator(AwsSdkStorage awsSdkStorage, CancellationToken cancellationToken = default) =>
            new AwsSdkValidator(_amazonClientFactory.CreateAmazonS3Client(awsSdkStorage.StorageCredentials, cancellationToken),
                _amazonResponseHelperFactory, awsSdkStorage.Source);

        /// <summary>
        /// Unlike the S3 path, no client is built here: the Graph factories, credentials and source
        /// are handed to the validator to use.
        /// </summary>
        public IStorageValidator CreateOneDriveValidator(OneDriveStorage oneDriveStorage) =>
            new OneDriveValidator(_driveItemsRequestsFactory, _driveRequestsFactory, _groupsRequestsFactory, _usersRequestsFactory,
                _graphServiceClientFactory, oneDriveStorage.StorageCredentials, oneDriveStorage.Source);

        /// <summary>
        /// Box and SMB validators receive the whole storage rather than its credentials and source.
        /// </summary>
        public IStorageValidator CreateBoxValidator(BoxStorage boxStorage) => new BoxValidator(_boxValidatorFactory, _boxClientFactory, _boxRequestsFactory, boxStorage);

        public IStorageValidator CreateSmbValidator(SmbStorage smbStorage) => new SmbValidator(_smbClientFactory, smbStorage);

        /// <summary>
        /// Azure Blob also gets a client validator service besides its client and request
        /// factories.
        /// </summary>
        public IStorageValidator CreateAzureBlobValidator(AzureBlobStorage blobStorage) =>
            new AzureBlobValidator(_azureBlobClientFactory, _azureBlobRequestsFactory, _azureBlobClientValidatorService, blobStorage);
    }
}
