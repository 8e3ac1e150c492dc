using Azure.Storage.Blobs.Models;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// One prepared upload. Everything it needs is fixed when it is created, so UploadBlob takes
    /// only a cancellation token.
    /// </summary>
    public interface IUploadBlob
    {
        /// <summary>
        /// Uploads the blob asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The uploaded blob's properties.</returns>
        Task<BlobProperties> UploadBlob( CancellationToken cancellationToken = default );
    }
}
