/*
 * Uploads a stream to Azure Blob Storage as a block blob in stages. UploadBlob first removes any
 * blob of the same name, then reads the stream in chunks and stages each chunk as a block under a
 * fresh ID. It then commits the collected ID list, so the blob appears with its content in staging
 * order, and returns the committed blob's properties. GetBase64BlockId and CommitBlocksToBlob are
 * its helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;

namespace jalridex.mdcs.azureblob
{
    internal sealed class BlockBlobUploader : IUploadBlob
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly BlobUploadParameters _blobUploadParameters;

        public BlockBlobUploader(IAzureBlobClientFactory azureBlobClientFactory, BlobUploadParameters blobUploadParameters)
        {
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _blobUploadParameters = blobUploadParameters ?? throw new ArgumentNullException(nameof(blobUploadParameters));
        }

        /// <summary>
        /// Checks cancellation before any network call, so an already-cancelled token throws
        /// without touching the container.
        /// </summary>
        public async Task<BlobProperties> UploadBlob(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var stopwatch = Stopwatch.StartNew();
            var blobClient = _azureBlobClientFactory.CreateBlockBlobClient(_blobUploadParameters.AzureBlobCredentials, _blobUploadParameters.ContainerName, _blobUploadParameters.BlobName);
            // Runs before staging, so the new blocks are not committed alongside an existing blob
            // of that name.
            await blobClient.DeleteBlobIfAlreadyExists(cancellationToken).ConfigureAwait(false);

            // Holds block IDs in staging order, which the commit uses as content order. Each ID is
            // added only after its block is staged, so the list matches what the service holds.
            var blocks = new List<string>();

            // The chunk size 4194304 is 4 × 1024 × 1024. If the stream yields no chunks, an empty
            // list is committed.
            await foreach (var chunk in _blobUploadParameters.Stream.ReadChunks(4194304, cancellationToken).ConfigureAwait(false))
            {
                var blockId = GetBase64BlockId();

                await using (var stream = new MemoryStream(chunk))
                {
                    await blobClient.StageBlockAsync(blockId, stream, cancellationToken: cancellationToken).ConfigureAwait(false);
                    blocks.Add(blockId);
                    ServiceLogger.Log(LoggerName.Azure, $"[UploadBlockBlob] Successfully staged block ({blockId}) to blob ({blobClient.Name})", LogLevel.Info);
                }
            }

            await CommitBlocksToBlob(blobClient, blobRequestConditions: null, blocks, cancellationToken).ConfigureAwait(false);
            stopwatch.Stop();
            ServiceLogger.Log(LoggerName.Azure, $"[UploadBlockBlob] Successfully uploaded blob ({blobClient.Name}) to container ({blobClient.BlobContainerName}) " + $"in {stopwatch.Elapsed.TotalMinutes:F3} minutes", LogLevel.Info);

            // Reads the properties after the commit, so the returned values describe the committed
            // blob.
            var blobProperties = await blobClient.GetPropertiesAsync(conditions: null, cancellationToken).ConfigureAwait(false);
            return blobProperties.Value;
        }

        private static string GetBase64BlockId()
        {
            // Guid.ToString() gives 36 characters, so every ID encodes to 48 Base64 characters.
            // Azure requires all block IDs of one blob to be Base64 and of equal length.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
        }

        private static async Task CommitBlocksToBlob(BlockBlobClient blobClient, BlobRequestConditions? blobRequestConditions, IEnumerable<string> blocks, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Staged blocks stay invisible in the blob until this call. Null conditions commit
            // without ETag or lease checks.
            await blobClient.CommitBlockListAsync(blocks, httpHeaders: null, metadata: null, blobRequestConditions, accessTier: null, cancellationToken).ConfigureAwait(false);
            ServiceLogger.Log(LoggerName.Azure, $"[CommitBlocksToBlob] Successfully committed block list for blob ({blobClient.Name}) in container ({blobClient.BlobContainerName})", LogLevel.Info);
        }
    }
}
