namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Builds an IUploadBlob from an upload's parameters. The client factory is passed in with each
    /// call, so the uploader it returns depends on that factory to reach storage.
    /// </summary>
    public interface IBlobUploadRequestsFactory
    {
        /// <summary>
        /// Creates a blob uploader based on the specified parameters.
        /// </summary>
        /// <param name="azureBlobClientFactory">The Azure Blob client factory.</param>
        /// <param name="blobUploadParameters">The parameters for the blob upload.</param>
        /// <returns>An instance of the blob uploader.</returns>
        IUploadBlob CreateBlobUploader( IAzureBlobClientFactory azureBlobClientFactory,
                                                                                          BlobUploadParameters blobUploadParameters );
    }
}
