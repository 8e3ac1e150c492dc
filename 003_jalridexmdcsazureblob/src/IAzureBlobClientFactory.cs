using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;

using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Interface defining the factory for creating Azure Blob clients.
    /// </summary>
    public interface IAzureBlobClientFactory
    {
        /// <summary>
        /// Gets the blob service client.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="options">The client options, when not the defaults.</param>
        /// <returns>The blob service client.</returns>
        BlobServiceClient GetBlobServiceClient( AzureBlobCredentials azureBlobCredentials, BlobClientOptions? options = null );

        /// <summary>
        /// Gets the blob container client.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <returns>The blob container client.</returns>
        BlobContainerClient GetBlobContainerClient( AzureBlobCredentials azureBlobCredentials, string containerName );

        /// <summary>
        /// Gets the blob client.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <param name="blobName">The name of the blob.</param>
        /// <returns>The blob client.</returns>
        BlobClient GetBlobClient( AzureBlobCredentials azureBlobCredentials, string containerName, string blobName );

        /// <summary>
        /// The same clients for the credentials as the storage messages carry them (client secret encrypted).
        /// </summary>
        BlobContainerClient GetBlobContainerClient( AzureBlobCredentialsMessage azureBlobCredentials, string containerName );

        BlobClient GetBlobClient( AzureBlobCredentialsMessage azureBlobCredentials, string? containerName, string blobName );

        /// <summary>
        /// Creates a new instance of the <see cref="BlockBlobClient"/> class.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <param name="blobName">The name of the blob.</param>
        /// <returns>The created block blob client.</returns>
        BlockBlobClient CreateBlockBlobClient( AzureBlobCredentials azureBlobCredentials, string containerName, string blobName );

        /// <summary>
        /// Creates a new instance of the <see cref="PageBlobClient"/> class.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <param name="blobName">The name of the blob.</param>
        /// <returns>The created page blob client.</returns>
        PageBlobClient CreatePageBlobClient( AzureBlobCredentials azureBlobCredentials, string containerName, string blobName );

        /// <summary>
        /// Creates a new instance of the <see cref="AppendBlobClient"/> class.
        /// </summary>
        /// <param name="azureBlobCredentials">The Azure Blob credentials.</param>
        /// <param name="containerName">The name of the container.</param>
        /// <param name="blobName">The name of the blob.</param>
        /// <returns>The created append blob client.</returns>
        AppendBlobClient CreateAppendBlobClient( AzureBlobCredentials azureBlobCredentials, string containerName, string blobName );
    }
}
