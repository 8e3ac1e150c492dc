/*
 * Chooses the uploader for one upload from the requested blob type and, for block blobs, the
 * stream size; the chosen uploader gets the same client factory and parameters, and an
 * unrecognised type throws ArgumentOutOfRangeException.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Custom implementation of IBlobUploadRequestsFactory.
/// </summary>
public sealed class BlobUploadRequestsFactory : IBlobUploadRequestsFactory
{
    /// <summary>
    /// Creates a blob uploader based on the specified blob upload parameters.
    /// </summary>
    public IUploadBlob CreateBlobUploader(IAzureBlobClientFactory azureBlobClientFactory, BlobUploadParameters blobUploadParameters)
    {
        // Stream.Length is read only for block blobs, so that stream must report its length. The
        // limit is 30 × 1024 × 1024 = 31,457,280 bytes: a stream of exactly that size uses
        // OneOperationBlobUploader, and one byte more uses BlockBlobUploader.
        return blobUploadParameters.BlobType switch
        {
            models.BlobType.Block => blobUploadParameters.Stream.Length <= AzureBlobSettings.UploadBlockBlobInOneOperationLimitInBytes
                ? new OneOperationBlobUploader(azureBlobClientFactory, blobUploadParameters)
                : new BlockBlobUploader(azureBlobClientFactory, blobUploadParameters),
            models.BlobType.Page => new PageBlobUploader(azureBlobClientFactory, blobUploadParameters),
            models.BlobType.Append => new AppendBlobUploader(azureBlobClientFactory, blobUploadParameters),
            _ => throw new ArgumentOutOfRangeException(nameof(blobUploadParameters.BlobType), blobUploadParameters.BlobType, null),
        };
    }
}
