/*
 * Uploads a seekable stream to Azure Blob Storage as an append blob, replacing any blob already at
 * that name. The blob is deleted if present and recreated empty, then the stream is read in chunks
 * no larger than the client's maximum append-block size, each chunk appended as one block. After
 * each block the stream is re-positioned by an offset counted from its start, and the loop ends
 * when no bytes remain, a read returns nothing, or the blob reaches its maximum block count. The
 * blob's properties are fetched and returned after the timing is logged.
 */
using System.Diagnostics;
using Azure;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

internal sealed class AppendBlobUploader : IUploadBlob
{
    /// <summary>
    /// Supplies the append-blob client built from the upload parameters' credentials, container and
    /// blob name.
    /// </summary>
    private readonly IAzureBlobClientFactory _azureBlobClientFactory;
    private readonly BlobUploadParameters _blobUploadParameters;

    /// <summary>
    /// Both dependencies are required; null for either throws ArgumentNullException.
    /// </summary>
    public AppendBlobUploader(IAzureBlobClientFactory azureBlobClientFactory,
        BlobUploadParameters blobUploadParameters)
    {
        _azureBlobClientFactory = azureBlobClientFactory ??
                                  throw new ArgumentNullException(nameof(azureBlobClientFactory));
        _blobUploadParameters = blobUploadParameters ?? throw new ArgumentNullException(nameof(blobUploadParameters));
    }

    public async Task<BlobProperties> UploadBlob(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var stopwatch = Stopwatch.StartNew();

        var appendBlobClient = _azureBlobClientFactory.CreateAppendBlobClient(_blobUploadParameters.AzureBlobCredentials,
            _blobUploadParameters.ContainerName, _blobUploadParameters.BlobName);

        // Removing the old blob first means appends start on an empty blob rather than adding to
        // earlier content.
        await appendBlobClient.DeleteBlobIfAlreadyExists(cancellationToken).ConfigureAwait(false);

        await appendBlobClient.CreateAsync(null, null, null, cancellationToken).ConfigureAwait(false);

        var streamLength = _blobUploadParameters.Stream.Length;
        long startOffSet = 0;

        do
        {
            // The chunk is capped by both the bytes left and the service's per-append limit; with
            // a 10 MB stream and a 4 MB limit, blocks of 4, 4 and 2 MB are sent.
            var bytesRead = (int)Math.Min(streamLength, appendBlobClient.AppendBlobMaxAppendBlockBytes);
            var data = new byte[bytesRead];
            var numBytesRead = await _blobUploadParameters.Stream
                .ReadAsync(data.AsMemory(0, bytesRead), cancellationToken)
                .ConfigureAwait(false);

            // An empty stream gives a zero-byte read here, leaving the created blob empty.
            if (numBytesRead == 0) break;

            // Only the bytes actually read are wrapped, so a short read never appends trailing
            // zeros from the buffer.
            await using var memoryStream = new MemoryStream(data, 0, numBytesRead);

            var result = await appendBlobClient.AppendBlockAsync(memoryStream, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            ServiceLogger.Log(LoggerName.CloudStorageService,
                $"[UploadAppendBlob] Successfully uploaded block (#{result.Value.BlobCommittedBlockCount}) to append blob ({appendBlobClient.Name})",
                LogLevel.Info);

            // When the service reports the block-count limit, no further append can succeed, so
            // the remaining length decides between failing and finishing.
            if (result.Value.BlobCommittedBlockCount == appendBlobClient.AppendBlobMaxBlocks)
            {
                if (streamLength > 0)
                {
                    throw new FileUploadException(
                        $"[UploadAppendBlob] Incompletely uploaded append blob {_blobUploadParameters.BlobName} to container {_blobUploadParameters.ContainerName} in " +
                        $"Azure Blob Storage Account {_blobUploadParameters.AzureBlobCredentials.StorageAccount}. " +
                        $"The maximum number of blocks ({appendBlobClient.AppendBlobMaxBlocks}) has been attained, " +
                        $"but there are ({streamLength}) bytes left.");
                }

                break;
            }

            startOffSet += numBytesRead;
            streamLength -= numBytesRead;

            // Seeking from the start by the running offset keeps the next read aligned with the
            // bytes already appended.
            _blobUploadParameters.Stream.Seek(startOffSet, SeekOrigin.Begin);
        } while (streamLength > 0);

        stopwatch.Stop();
        ServiceLogger.Log(LoggerName.CloudStorageService,
            $"[UploadAppendBlob] Successfully uploaded append blob ({appendBlobClient.Name}) to container ({appendBlobClient.BlobContainerName}) " +
            $"in {stopwatch.Elapsed.TotalSeconds:F3} seconds",
            LogLevel.Info);

        var response = await appendBlobClient.GetPropertiesAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return response;
    }
}
