/*
 * Builds the file operations service for a storage type by switching on its protocol. The
 * constructor takes fourteen dependencies, rejects any null and keeps them for reuse. Each
 * CreateFileOperationsService call builds a new service. For AWS, Box, SMB and Azure blob it also
 * builds a new client or requests factory around the shared dependencies. Services from separate
 * calls share the injected objects but not those per-call factories.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.file.operations;

public sealed class FileOperationsServiceFactory : IFileOperationsServiceFactory
{
    /// <summary>
    /// These are held for the factory's lifetime; the AES factory goes into each Amazon, Box and
    /// SMB client factory built per call.
    /// </summary>
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IOneDriveFileOperationsRequestsFactory _oneDriveFileOperationsRequestsFactory;
    private readonly IDriveRequestsFactory _driveRequestsFactory;
    private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;
    private readonly IGraphServiceClientFactory _graphServiceClientFactory;
    private readonly IFileApi _fileApi;
    private readonly IFileInformationBuilderFactory _fileInformationBuilderFactory;
    private readonly ISmbApiRetryPolicyFactory _smbApiRetryPolicyFactory;
    private readonly IBoxRetryPolicyFactory _boxRetryPolicyFactory;
    private readonly IBoxMetadataCloner _boxMetadataCloner;
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;
    private readonly IBoxFileOperationsRequestsFactory _boxFileOperationsRequestsFactory;
    private readonly IBlobUploadRequestsFactory _blobUploadRequestsFactory;
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    /// <summary>
    /// Parameter order differs from field declaration order, so match positional arguments by name.
    /// </summary>
    public FileOperationsServiceFactory(IManagedAesFactory managedAesFactory, 
        IDriveRequestsFactory driveRequestsFactory, 
        IDriveItemsRequestsFactory driveItemsRequestsFactory,
        IOneDriveFileOperationsRequestsFactory oneDriveFileOperationsRequestsFactory,  
        IGraphServiceClientFactory graphServiceClientFactory,
        IFileInformationBuilderFactory fileInformationBuilderFactory,
        ISmbApiRetryPolicyFactory smbApiRetryPolicyFactory,
        IBoxRetryPolicyFactory boxRetryPolicyFactory,
        IFileApi fileApi,
        IBoxMetadataCloner boxMetadataCloner,
        IAzureBlobClientFactory azureBlobClientFactory,
        IBoxFileOperationsRequestsFactory boxFileOperationsRequestsFactory,
        IBlobUploadRequestsFactory blobUploadRequestsFactory,
        IBoxRequestsFactory boxRequestsFactory)
    {
        // Checks run in body order, so the first null in that order is the one reported, at
        // construction rather than later inside a created service.
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _oneDriveFileOperationsRequestsFactory = oneDriveFileOperationsRequestsFactory ?? throw new ArgumentNullException(nameof(oneDriveFileOperationsRequestsFactory));
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
        _driveItemsRequestsFactory = driveItemsRequestsFactory ?? throw new ArgumentNullException(nameof(driveItemsRequestsFactory));
        _graphServiceClientFactory = graphServiceClientFactory ?? throw new ArgumentNullException(nameof(graphServiceClientFactory));
        _fileInformationBuilderFactory = fileInformationBuilderFactory ?? throw new ArgumentNullException(nameof(fileInformationBuilderFactory));
        _smbApiRetryPolicyFactory = smbApiRetryPolicyFactory ?? throw new ArgumentNullException(nameof(smbApiRetryPolicyFactory));
        _boxRetryPolicyFactory = boxRetryPolicyFactory ?? throw new ArgumentNullException(nameof(boxRetryPolicyFactory));
        _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        _boxMetadataCloner = boxMetadataCloner ?? throw new ArgumentNullException(nameof(boxMetadataCloner));
        _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
        _boxFileOperationsRequestsFactory =
            boxFileOperationsRequestsFactory ?? throw new ArgumentNullException(nameof(boxFileOperationsRequestsFactory));
        _blobUploadRequestsFactory =
            blobUploadRequestsFactory ?? throw new ArgumentNullException(nameof(blobUploadRequestsFactory));
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    /// <summary>
    /// Nothing is cached. Two calls for the same storage type return distinct services, and
    /// OneDrive is the only case that uses just the injected factories.
    /// </summary>
    public IFileOperationsService CreateFileOperationsService(StorageType storageType)
    {
        IFileOperationsService fileOperationsService;
        // Only the protocol type is inspected; no other StorageType data affects which service is
        // built.
        switch (storageType.ProtocolType)
        {
            case StorageProtocolType.AwsSdk:
                // The Amazon client factory receives only the shared AES factory.
                var amazonClientFactory = new AmazonClientFactory(_managedAesFactory);
                fileOperationsService = new AmazonS3FileOperationsService(amazonClientFactory, _fileInformationBuilderFactory, _fileApi);
                break;

            case StorageProtocolType.GraphSdk:
                // OneDrive gets the Graph client factory plus the three injected OneDrive request
                // factories; nothing is built here.
                fileOperationsService = new OneDriveFileOperationsService(_graphServiceClientFactory,
                    _driveRequestsFactory,
                    _driveItemsRequestsFactory,
                    _oneDriveFileOperationsRequestsFactory,
                    _fileInformationBuilderFactory, _fileApi);
                break;

            case StorageProtocolType.BoxSdk:
                // The Box retry policy reaches the service only through this client factory, and a
                // fresh items-requests object is created from the injected requests factory on
                // every call.
                var boxClientFactory = new BoxClientFactory(_managedAesFactory, _boxRetryPolicyFactory);
                fileOperationsService = new BoxFileOperationsService(boxClientFactory, _fileInformationBuilderFactory, _fileApi, _boxMetadataCloner, _boxFileOperationsRequestsFactory, _boxRequestsFactory.CreateBoxItemsRequests());
                break;

            case StorageProtocolType.Smb:
                // The file API and retry factory go into the SMB client factory; the SMB service
                // itself receives neither directly.
                var smbClientFactory = new SmbClientFactory(_managedAesFactory, _fileApi, _smbApiRetryPolicyFactory);
                fileOperationsService = new SmbFileOperationsService(smbClientFactory, _fileInformationBuilderFactory);
                break;

            case StorageProtocolType.AzureBlobSdk:
                // The Azure blob service sees only this wrapper over the client, file API and
                // upload-request factories, plus the information builder factory.
                var azureBlobRequestsFactory = new AzureBlobRequestsFactory(_azureBlobClientFactory, _fileApi, _blobUploadRequestsFactory);
                fileOperationsService = new AzureBlobFileOperationsService(azureBlobRequestsFactory, _fileInformationBuilderFactory);
                break;

            default:
                // A protocol value with no case throws and names storageType, so callers never get
                // null back.
                throw new ArgumentOutOfRangeException(nameof(storageType));
        }
        return fileOperationsService;
    }
}
