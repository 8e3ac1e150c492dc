using Azure.Storage.Blobs.Models;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Per-blob operations, each taking a parameter object that carries what the call needs.
    /// DownloadBlob returns a Stream that the caller then holds. UploadBlob and RenameBlob return
    /// the resulting BlobProperties. DeleteBlob, unlike the other three, has no default for its
    /// cancellation token, so every caller must pass one. These parameter types are declared in
    /// this namespace, not in the models namespace that the credentials come from.
    /// </summary>
    public interface IBlobRequests
    {

        /// <summary>
        /// Downloads a blob from Azure Blob Storage.
        /// </summary>
        /// <param name="blobOperationsParameters">The parameters for the blob operation.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the downloaded content as a stream.</returns>
        Task<Stream> DownloadBlob( BlobOperationsParameters blobOperationsParameters,
                                      CancellationToken cancellationToken = default );

        /// <summary>
        /// Uploads a blob to Azure Blob Storage.
        /// </summary>
        /// <param name="blobUploadParameters">The parameters for uploading the blob.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        /// <returns>The uploaded blob's properties.</returns>
        Task<BlobProperties> UploadBlob( BlobUploadParameters blobUploadParameters, CancellationToken cancellationToken = default );

        /// <summary>
        /// Deletes a blob from Azure Blob Storage.
        /// </summary>
        /// <param name="blobOperationsParameters">The parameters for the blob deletion operation.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task DeleteBlob( BlobOperationsParameters blobOperationsParameters,
                                      CancellationToken cancellationToken );

        /// <summary>
        /// Renames a blob in Azure Blob Storage.
        /// </summary>
        /// <param name="blobRenameParameters">The parameters for the blob rename operation.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The properties of the renamed blob.</returns>
        Task<BlobProperties> RenameBlob( BlobRenameParameters blobRenameParameters,
                                        CancellationToken cancellationToken = default );
    }
}
