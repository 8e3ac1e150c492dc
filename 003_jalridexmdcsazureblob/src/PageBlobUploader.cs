/*
 * Uploads a seekable stream to Azure as a page blob in chunks and returns the new blob's
 * properties. Any existing blob with the same name is deleted first. A blob is then created at the
 * stream length rounded up to 512 bytes and filled chunk by chunk, starting at offset 0. Elapsed
 * time, measured from client creation to the last chunk, is logged before the properties are
 * fetched.
 */
using System.Diagnostics;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob;

internal sealed class PageBlobUploader : IUploadBlob
{
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;
    private readonly BlobUploadParameters _blobUploadParameters;

    public PageBlobUploader(IAzureBlobClientFactory azureBlobClientFactory, BlobUploadParameters blobUploadParameters)
    {
        _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
        _blobUploadParameters = blobUploadParameters ?? throw new ArgumentNullException(nameof(blobUploadParameters));
    }

    public async Task<BlobProperties> UploadBlob(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Stopwatch stopwatch = Stopwatch.StartNew();

        PageBlobClient pageBlobClient = _azureBlobClientFactory.CreatePageBlobClient(
            _blobUploadParameters.AzureBlobCredentials, _blobUploadParameters.ContainerName,
            _blobUploadParameters.BlobName);

        await pageBlobClient.DeleteBlobIfAlreadyExists(cancellationToken).ConfigureAwait(false);

        // In Azure, page blob size must be a multiple of 512 bytes
        long uploadSize = _blobUploadParameters.Stream.Length % 512 != 0 ? _blobUploadParameters.Stream.Length + (512 - _blobUploadParameters.Stream.Length % 512) : _blobUploadParameters.Stream.Length;

        await pageBlobClient.CreateAsync(
            size: uploadSize, 
            cancellationToken: cancellationToken).ConfigureAwait(false);

        long maxUploadSize = uploadSize;
        long offset = 0;

        while (maxUploadSize > 0)
        {
            // Each chunk is capped by the client's per-call page upload limit, and the remaining
            // size includes the rounding padding.
            int bufferSize = (int)Math.Min(maxUploadSize, pageBlobClient.PageBlobMaxUploadPagesBytes);

            byte[] blockBuffer = new byte[bufferSize];

            int bytesRead = await _blobUploadParameters.Stream.ReadAsync(
                blockBuffer.AsMemory(0, bufferSize), cancellationToken).ConfigureAwait(false);

            if (bytesRead == 0)
            {
                break;
            }

            // The whole buffer is sent even when fewer bytes were read, so trailing zeros pad the
            // last chunk. For 1000 bytes, 1024 are sent, offset and remainder move by 1000, and
            // the next 24-byte read returns 0 and ends the loop.
            await using MemoryStream memoryStream = new(blockBuffer);

            await pageBlobClient.UploadPagesAsync(
                memoryStream,
                offset,
                cancellationToken: cancellationToken).ConfigureAwait(false);

            ServiceLogger.Log(LoggerName.AzureBlob,
                $"[UploadPageBlob] Successfully uploaded pages to page blob ({pageBlobClient.Name})");

            offset += bytesRead;
            maxUploadSize -= bytesRead;
            // Moves the stream to the next unsent byte, which requires a stream that supports
            // seeking.
            _blobUploadParameters.Stream.Seek(offset, SeekOrigin.Begin);
        }

        stopwatch.Stop();

        ServiceLogger.Log(LoggerName.AzureBlob,
            $"[UploadPageBlob] Successfully uploaded page blob ({pageBlobClient.Name}) to container ({pageBlobClient.BlobContainerName}) " +
            $"in {stopwatch.Elapsed.TotalSeconds:F3} seconds");

        BlobProperties blobProperties = await pageBlobClient.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

        return blobProperties;
    }
}
