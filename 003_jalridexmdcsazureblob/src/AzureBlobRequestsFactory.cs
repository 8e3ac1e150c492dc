using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Factory class for creating Azure Blob requests.
/// </summary>
public sealed class AzureBlobRequestsFactory : IAzureBlobRequestsFactory
{
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;
    private readonly IFileApi _fileApi;
    private readonly IBlobUploadRequestsFactory _blobUploadRequestsFactory;

    /// <summary>
    /// Initializes a new instance of the AzureBlobRequestsFactory class.
    /// </summary>
    /// <param name="azureBlobClientFactory">The factory to create Azure Blob client for requests.</param>
    /// <param name="fileApi">The utility to perform file operations</param>
    /// <param name="blobUploadRequestsFactory">The factory to create blob upload requests.</param>
    /// <exception cref="ArgumentNullException">Thrown when any of the parameters are null.</exception>
    public AzureBlobRequestsFactory(IAzureBlobClientFactory azureBlobClientFactory, IFileApi fileApi, IBlobUploadRequestsFactory blobUploadRequestsFactory)
    {
        // Every dependency is required; these are passed on to each request object this factory
        // creates.
        _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
        _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        _blobUploadRequestsFactory = blobUploadRequestsFactory ?? throw new ArgumentNullException(nameof(blobUploadRequestsFactory));;
    }

    /// <summary>
    /// Creates a new instance of the `IContainerRequests` interface using the `AzureBlobClientFactory` as a dependency.
    /// </summary>
    /// <returns>A new instance of the `IContainerRequests` interface.</returns>
    public IContainerRequests CreateContainerRequest()
    {
        // Each call returns a new request object that shares the injected client factory.
        return new ContainerRequests(_azureBlobClientFactory);
    }

    /// <summary>
    /// Creates a new instance of the `IBlobRequests` interface using the `AzureBlobClientFactory` as a dependency.
    /// </summary>
    /// <returns>A new instance of the `IBlobRequests` interface.</returns>
    public IBlobRequests CreateBlobRequest()
    {
        // Blob requests also need file access and the upload factory to choose an uploader.
        return new BlobRequests(_azureBlobClientFactory, _fileApi, _blobUploadRequestsFactory);
    }
}
