/*
 * Uploads a whole stream to Azure Blob Storage in one client call after removing any blob of the
 * same name, then logs the elapsed seconds and returns the uploaded blob's properties. Unlike the
 * block uploader, it manages no block IDs and no commit step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob
{
    internal sealed class OneOperationBlobUploader : IUploadBlob
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly BlobUploadParameters _blobUploadParameters;

        public OneOperationBlobUploader(IAzureBlobClientFactory azureBlobClientFactory, BlobUploadParameters blobUploadParameters)
        {
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _blobUploadParameters = blobUploadParameters ?? throw new ArgumentNullException(nameof(blobUploadParameters));
        }

        public async Task<BlobProperties> UploadBlob(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var stopwatch = Stopwatch.StartNew();
            var blobClient = _azureBlobClientFactory.GetBlobClient(_blobUploadParameters.AzureBlobCredentials, _blobUploadParameters.ContainerName, _blobUploadParameters.BlobName);
            // Runs before the upload, so the new content does not meet an existing blob of that
            // name.
            await blobClient.DeleteBlobIfAlreadyExists(cancellationToken).ConfigureAwait(false);

            // Hands the entire stream to the client in a single call, with no chunking or block
            // list kept here.
            await blobClient.UploadAsync(_blobUploadParameters.Stream, cancellationToken).ConfigureAwait(false);
            stopwatch.Stop();
            // Reports seconds with three decimals, where the block uploader reports minutes.
            ServiceLogger.Log(LoggerName.Azure, $"[UploadBlockBlobInOneOperation] Successfully uploaded block blob ({blobClient.Name}) to container ({blobClient.BlobContainerName}) " + $"in {stopwatch.Elapsed.TotalSeconds:F3} seconds", LogLevel.Info);
            // Fetches the properties after the upload, so the result reflects the stored blob.
            var blobProperties = await blobClient.GetPropertiesAsync(conditions: null, cancellationToken).ConfigureAwait(false);
            return blobProperties.Value;
        }
    }
}
