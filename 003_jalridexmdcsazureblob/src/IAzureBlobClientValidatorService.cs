using Azure.Storage.Blobs;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Checks that clients built for a storage account and its containers work. Both methods return
    /// a bare Task, so a caller learns of failure only through a faulted task. Existing comments
    /// describe each method; this interface has no summary of its own.
    /// </summary>
    public interface IAzureBlobClientValidatorService
    {
        /// <summary>
        /// Validates the specified Azure Blob Service Client asynchronously.
        /// </summary>
        /// <param name="blobServiceClient">The Azure Blob Service Client to validate.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ValidateBlobServiceClient( BlobServiceClient blobServiceClient, CancellationToken cancellationToken = default );

        /// <summary>
        /// Validates the blob container client asynchronously.
        /// </summary>
        /// <param name="blobContainerClient">The blob container client to validate.</param>
        /// <param name="cancellationToken">The cancellation token for the asynchronous operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ValidateBlobContainerClient( BlobContainerClient blobContainerClient, CancellationToken cancellationToken = default );
    }
}
