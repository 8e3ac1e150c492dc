/*
 * Wraps Azure Blob Storage download, upload, delete and rename. Each operation gets a BlobClient
 * from the injected client factory using credentials, container and blob name, and rethrows SDK
 * request and authentication failures as AzureBlobSdkException. Uploads first copy non-seekable
 * input into a temporary file, then pass it to an uploader that the upload factory builds for each
 * request. Delete and rename check that the blob exists and is not leased, then take their own
 * lease so that the delete, or the copy-then-delete that makes up a rename, runs under that lease
 * ID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Stateless apart from its three injected collaborators, so it holds nothing between calls;
    /// each call builds its own blob and lease clients.
    /// </summary>
    internal sealed class BlobRequests : IBlobRequests
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly IFileApi _fileApi;
        private readonly IBlobUploadRequestsFactory _blobUploadRequestsFactory;

        public BlobRequests(IAzureBlobClientFactory azureBlobClientFactory, IFileApi fileApi,
            IBlobUploadRequestsFactory blobUploadRequestsFactory)
        {
            // All three dependencies are required; a null argument fails construction immediately
            // rather than at first use.
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
            _blobUploadRequestsFactory = blobUploadRequestsFactory ?? throw new ArgumentNullException(nameof(blobUploadRequestsFactory));
        }

        /// <summary>
        /// Returns a readable stream over the blob rather than its bytes, so the caller owns the
        /// stream and must dispose it.
        /// </summary>
        public async Task<Stream> DownloadBlob(BlobOperationsParameters blobOperationsParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var blobClient = _azureBlobClientFactory.GetBlobClient(
                blobOperationsParameters.AzureBlobCredentials,
                blobOperationsParameters.ContainerName,
                blobOperationsParameters.BlobName);

            try
            {
                AzureBlobMonitoring.CountDownloadBlobDebugOnly();
                // Passing false for allowing blob modifications makes the returned stream fail on
                // later reads if the blob changes while it is being read.
                return await blobClient.OpenReadAsync(new BlobOpenReadOptions(false), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is RequestFailedException or AuthenticationFailedException)
            {
                // Only request and authentication failures are wrapped; any other exception,
                // including cancellation, propagates unchanged.
                throw new AzureBlobSdkException(ex.Message, ex);
            }
        }

        public async Task<BlobProperties> UploadBlob(BlobUploadParameters blobUploadParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // A temp file is created on every call, even when the stream is seekable and the file
            // goes unused; the finally block removes it either way.
            var tempFile = _fileApi.CreateTempFile();

            try
            {
                AzureBlobMonitoring.CountUploadBlobsDebugOnly();

                // An uploader may need to rewind or measure its input, which a forward-only stream
                // cannot support, so such input is buffered to disk first.
                if (blobUploadParameters.Stream.CanSeek == false)
                {
                    await using var tempUploadFileStream =
                        _fileApi.CreateRemovableFileStream(tempFile, FileMode.Open, FileAccess.ReadWrite);
                    
                    await blobUploadParameters.Stream.CopyToAsync(tempUploadFileStream, cancellationToken).ConfigureAwait(false);
                    // After CopyToAsync the file stream sits at its end; without rewinding, the
                    // uploader would read zero bytes.
                    tempUploadFileStream.ResetPosition();

                    // Only the stream is swapped; credentials, container, name and blob type are
                    // carried over unchanged so the same uploader is chosen.
                    return await UploadBlobByType(new BlobUploadParameters
                    {
                        AzureBlobCredentials = blobUploadParameters.AzureBlobCredentials,
                        Stream = tempUploadFileStream,
                        ContainerName = blobUploadParameters.ContainerName,
                        BlobName = blobUploadParameters.BlobName,
                        BlobType = blobUploadParameters.BlobType
                    }, cancellationToken).ConfigureAwait(false);
                }

                // A seekable stream may already have been read by the caller, so it is rewound to
                // upload its full content.
                blobUploadParameters.Stream.ResetPosition();

                return await UploadBlobByType(blobUploadParameters, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is RequestFailedException or AuthenticationFailedException or IOException)
            {
                // IOException is wrapped here as well, because the temp-file copy can fail with
                // disk errors before any SDK call is made.
                throw new AzureBlobSdkException(ex.Message, ex);
            }
            finally
            {
                // Skipped when the temp path is blank, so SafeDelete is never called with an empty
                // path.
                if (!tempFile.IsNullOrWhiteSpace())
                {
                    _fileApi.SafeDelete(tempFile);
                }
            }
        }

        /// <summary>
        /// The factory builds a fresh uploader for each call from the client factory and the
        /// parameters, which include BlobType, and this method just awaits its upload.
        /// </summary>
        private async Task<BlobProperties> UploadBlobByType(BlobUploadParameters blobUploadParameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            return await _blobUploadRequestsFactory.CreateBlobUploader(_azureBlobClientFactory, blobUploadParameters)
                .UploadBlob(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletion requires the blob to exist and to be unleased; this method then takes a short
        /// lease so the delete only succeeds under that lease.
        /// </summary>
        public async Task DeleteBlob(BlobOperationsParameters blobOperationsParameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // The timer covers the existence and lease checks as well as the delete itself.
            var timer = Stopwatch.StartNew();

            var blobClient = _azureBlobClientFactory.GetBlobClient(
                blobOperationsParameters.AzureBlobCredentials,
                blobOperationsParameters.ContainerName,
                blobOperationsParameters.BlobName);
            
            // The lease client is created outside the try block so that the catch handler can use
            // it to release the lease.
            var blobLeaseClient = blobClient.GetBlobLeaseClient();

            try
            {
                // A missing blob raises FileDeleteException with a descriptive message instead of
                // letting the delete call fail.
                if (await blobClient.BlobExists(cancellationToken).ConfigureAwait(false) == false)
                {
                    throw new FileDeleteException(
                        $"Cannot delete object {blobOperationsParameters.BlobName} " +
                        $"from container {blobOperationsParameters.ContainerName} in " +
                        $"Azure Blob Storage Account {blobOperationsParameters.AzureBlobCredentials.StorageAccount} because the object was not found");
                }

                // A blob already leased by someone else is rejected up front, because a lease
                // acquire on it would be refused anyway.
                if (await blobClient.BlobIsLeased(cancellationToken).ConfigureAwait(false))
                {
                    throw new FileDeleteException(
                        $"Cannot delete object {blobOperationsParameters.BlobName} " +
                        $"from container {blobOperationsParameters.ContainerName} in " +
                        $"Azure Blob Storage Account {blobOperationsParameters.AzureBlobCredentials.StorageAccount} because the object it's leased");
                }
                
                // A fixed 60-second lease is long enough for the single delete call and expires on
                // its own if the process stops before releasing it.
                await blobLeaseClient.AcquireAsync(TimeSpan.FromSeconds(60), cancellationToken: cancellationToken).ConfigureAwait(false);
                
                // IncludeSnapshots removes the blob together with its snapshots; the LeaseId
                // condition makes the service reject the delete unless the lease just taken is
                // still held.
                await blobClient.DeleteAsync(DeleteSnapshotsOption.IncludeSnapshots, 
                    new BlobRequestConditions
                    {
                        LeaseId = blobLeaseClient.LeaseId
                    }, 
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is RequestFailedException or AuthenticationFailedException)
            {
                // On a failed delete the lease is released so the blob does not stay locked for up
                // to 60 seconds.
                try
                {
                    await blobLeaseClient.ReleaseAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                catch (Exception releaseEx)
                {
                    ServiceLogger.Log(LoggerName.AzureBlobSdk, $"[DeleteBlob] Failed to release lease for blob {blobOperationsParameters.BlobName}");
                    // If releasing also fails, the release error is what gets wrapped and thrown,
                    // and the original exception is not rethrown.
                    throw new AzureBlobSdkException(releaseEx.Message, releaseEx);
                }

                throw new AzureBlobSdkException(ex.Message, ex);
            }

            // The elapsed time is logged only on success; every failure path leaves the method by
            // throwing before this point.
            timer.Stop();
            
            ServiceLogger.Log(LoggerName.AzureBlobSdk,
                $"[DeleteBlob] Successfully deleted blob ({blobClient.Name}) from container ({blobClient.BlobContainerName}) " +
                $"in {timer.Elapsed.TotalSeconds:F3} seconds");
        }

        /// <summary>
        /// Renaming has no single storage operation behind it: the source is checked, copied to the
        /// new name on the server and then deleted, as done in StartBlobCopyAsync.
        /// </summary>
        public async Task<BlobProperties> RenameBlob(BlobRenameParameters blobRenameParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var timer = Stopwatch.StartNew();
            var oldBlobClient = _azureBlobClientFactory.GetBlobClient(
                blobRenameParameters.AzureBlobCredentials,
                blobRenameParameters.ContainerName,
                blobRenameParameters.OldFileName);

            try
            {
                if (await oldBlobClient.BlobExists(cancellationToken).ConfigureAwait(false) == false)
                {
                    throw new FileRenameException(
                        $"Cannot rename object {blobRenameParameters.OldFileName} " +
                        $"from container {blobRenameParameters.ContainerName} in " +
                        "Azure Blob Storage Account " + 
                        $"{blobRenameParameters.AzureBlobCredentials.StorageAccount} because the object was not found");
                }

                if (await oldBlobClient.BlobIsLeased(cancellationToken).ConfigureAwait(false))
                {
                    throw new FileRenameException(
                        $"Cannot rename object {blobRenameParameters.OldFileName} " +
                        $"from container {blobRenameParameters.ContainerName} in " +
                        "Azure Blob Storage Account " +
                        $"{blobRenameParameters.AzureBlobCredentials.StorageAccount} because the object it's leased");
                }
                
                // Returns the properties of the new blob as read after its copy finished, not
                // those of the source.
                var newBlobProperties = await StartBlobCopyAsync(blobRenameParameters, oldBlobClient, cancellationToken).ConfigureAwait(false);
                
                timer.Stop();
                
                ServiceLogger.Log(LoggerName.AzureBlobSdk,
                    $"[RenameBlob] Successfully renamed blob ({oldBlobClient.Name}) " +
                    $"from container ({oldBlobClient.BlobContainerName}) to ({blobRenameParameters.NewFileName}) " +
                    $"in {timer.Elapsed.TotalSeconds:F3} seconds");

                return newBlobProperties;
            }
            catch (Exception ex) when (ex is RequestFailedException or AuthenticationFailedException)
            {
                throw new AzureBlobSdkException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Leases the source for the whole copy, optionally leases an existing destination, polls
        /// the copy to completion and deletes the source only after a successful copy.
        /// </summary>
        private async Task<BlobProperties> StartBlobCopyAsync(BlobRenameParameters blobRenameParameters, BlobClient oldBlobClient, CancellationToken cancellationToken)
        {
            var oldBlobLeaseClient = oldBlobClient.GetBlobLeaseClient();
            // A duration of -1 seconds requests an infinite lease, so the source cannot be changed
            // or deleted by others until it is released or deleted here.
            await oldBlobLeaseClient.AcquireAsync(TimeSpan.FromSeconds(-1), cancellationToken: cancellationToken).ConfigureAwait(false);
            
            var blobClient = _azureBlobClientFactory.GetBlobClient(blobRenameParameters.AzureBlobCredentials, blobRenameParameters.ContainerName, blobRenameParameters.NewFileName);
            
            // These flags tell the finally block which leases it still needs to release.
            var blobExists = false;
            // Deleting the source also ends its lease, so once this is true there is nothing left
            // to release.
            var sourceDeleted = false;
            var blobLeaseClient = blobClient.GetBlobLeaseClient();

            BlobProperties currentBlobProperties;

            try
            {
                blobExists = await blobClient.BlobExists(cancellationToken).ConfigureAwait(false);

                if (blobExists)
                {
                    // A leased destination is treated as in use, and the rename is refused instead
                    // of overwriting it.
                    if (await blobClient.BlobIsLeased(cancellationToken).ConfigureAwait(false))
                    {
                        throw new FileRenameException(
                            $"Cannot rename object {blobRenameParameters.OldFileName} " +
                            $"from container {blobRenameParameters.ContainerName} in " +
                            "Azure Blob Storage Account " +
                            $"{blobRenameParameters.AzureBlobCredentials.StorageAccount} because an object " +
                            $"with the new name ({blobRenameParameters.NewFileName}) "+
                            $"already exists and it's leased");
                    }
                    
                    ServiceLogger.Log(LoggerName.AzureBlobSdk,
                        $"[RenameBlob] An object with the new name ({blobRenameParameters.NewFileName}) already exists " +
                        $"in container ({blobRenameParameters.ContainerName}) and its content will be overwritten " +
                        $"with the content of the object ({blobRenameParameters.OldFileName}) which is being renamed");

                    // An existing destination is also leased indefinitely so the copy can target
                    // it under a lease ID; a new blob needs no lease.
                    await blobLeaseClient.AcquireAsync(TimeSpan.FromSeconds(-1), cancellationToken: cancellationToken).ConfigureAwait(false);
                }

                // The copy runs on the server from the source URI; destination conditions are set
                // only when a destination lease exists, otherwise null means no condition.
                await blobClient.StartCopyFromUriAsync(
                        oldBlobClient.Uri,
                        new BlobCopyFromUriOptions
                        {
                            DestinationConditions = blobExists ? new BlobRequestConditions { LeaseId = blobLeaseClient.LeaseId } : null
                        },
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                
                // Polls once per second; for example, a copy that stays Pending for about three
                // seconds leads to three or four property reads before the status changes.
                while (true)
                {
                    await Task.Delay(1_000, cancellationToken).ConfigureAwait(false);
                    
                    currentBlobProperties = await blobClient.GetPropertiesAsync(cancellationToken: cancellationToken)
                        .ConfigureAwait(false);

                    if (currentBlobProperties.CopyStatus == CopyStatus.Pending)
                    {
                        continue;
                    }

                    // Any final status other than Success, such as Failed or Aborted, ends the
                    // rename with the source left in place.
                    if (currentBlobProperties.CopyStatus != CopyStatus.Success)
                    {
                        throw new FileRenameException(
                            $"Cannot rename object {blobRenameParameters.OldFileName} " +
                            $"from container {blobRenameParameters.ContainerName} in " +
                            "Azure Blob Storage Account " +
                            $"{blobRenameParameters.AzureBlobCredentials.StorageAccount} - there was an error while copying " +
                            $"the content to the new blob ({blobRenameParameters.NewFileName})");
                    }

                    // The source is deleted under its own lease ID, so a caller without that lease
                    // could not delete it here.
                    await oldBlobClient.DeleteAsync(DeleteSnapshotsOption.IncludeSnapshots,
                        new BlobRequestConditions { LeaseId = oldBlobLeaseClient.LeaseId },
                        cancellationToken).ConfigureAwait(false);
                    sourceDeleted = true;

                    break;
                }
            }
            finally
            {
                if (!sourceDeleted)
                {
                    // CancellationToken.None is used so the source lease is still released when
                    // the operation was cancelled, instead of the source staying locked
                    // indefinitely.
                    await oldBlobLeaseClient.ReleaseAsync(cancellationToken: CancellationToken.None).ConfigureAwait(false);
                }

                if (blobExists)
                {
                    // The destination lease was taken with infinite duration, so it must be
                    // released explicitly once the copy has finished or failed.
                    await blobLeaseClient.ReleaseAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }

            // This line is reached only through the break after a successful copy, so the variable
            // always holds the final destination properties.
            return currentBlobProperties;
        }
    }
}
