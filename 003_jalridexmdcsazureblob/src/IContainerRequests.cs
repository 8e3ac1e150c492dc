using Azure.Storage.Blobs.Models;

using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Listing operations for containers and blobs. Each call takes the credentials, so no
    /// connection state is kept between calls. The prefix is nullable and defaults to null. Results
    /// come back as a completed IEnumerable rather than a stream of pages, which suits a caller
    /// that wants the whole listing at once.
    /// </summary>
    public interface IContainerRequests
    {
        /// <summary>
        /// Lists the containers in Azure Blob Storage.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="prefix">The prefix for the container names.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a collection of container items.</returns>
        Task<IEnumerable<BlobContainerItem>> ListContainers( AzureBlobCredentials azureBlobCredentials,
                                                              string? prefix                = null,
                                                              CancellationToken cancellationToken = default );

        /// <summary>
        /// Lists the blobs in a container in Azure Blob Storage.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <param name="prefix">The prefix for the blob names.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a collection of blob items.</returns>
        Task<IEnumerable<BlobItem>> ListBlobsInContainer( AzureBlobCredentials azureBlobCredentials,
                                                           string containerName,
                                                           string? prefix                = null,
                                                           CancellationToken cancellationToken = default );
    }
}
