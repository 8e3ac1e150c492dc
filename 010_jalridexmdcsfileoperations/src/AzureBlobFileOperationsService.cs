/*
 * Implements the same storage hooks for Azure Blob Storage by handing each operation to a blob
 * request that the injected factory creates anew for every call. Each hook checks cancellation,
 * casts the generic information, credentials and file source to their Azure types, and passes
 * container and blob names to the request. Failures are caught only as AzureBlobSdkException,
 * logged with a message naming the blob and container, and rethrown as the matching download,
 * upload, delete or rename exception. Results are built from the blob properties the request
 * returns, and metadata copy does nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations
{
    internal sealed class AzureBlobFileOperationsService : FileOperationsService
    {
        private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;
        /// <summary>
        /// Error code compared against the inner RequestFailedException of a failed download to
        /// decide whether the archived note is added to the message.
        /// </summary>
        private const string BlobArchived = "BlobArchived";

        internal AzureBlobFileOperationsService(IAzureBlobRequestsFactory azureBlobRequestsFactory,
            IFileInformationBuilderFactory storageFileOperationsFactory)
            : base (storageFileOperationsFactory)
        {
            _azureBlobRequestsFactory = azureBlobRequestsFactory ?? throw new ArgumentNullException(nameof(azureBlobRequestsFactory));
        }

        protected override async Task<Stream> GetStreamHook(FileDownloadInformation fileDownloadInformation, 
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Casts run outside the try block, so a wrong information type throws
            // InvalidCastException without logging or wrapping.
            var azureBlobFileDownloadInformation = (AzureBlobFileDownloadInformation) fileDownloadInformation;

            try
            {
                return await _azureBlobRequestsFactory.CreateBlobRequest().DownloadBlob(new BlobOperationsParameters
                {
                    AzureBlobCredentials = azureBlobFileDownloadInformation.AzureBlobCredentials,
                    ContainerName = azureBlobFileDownloadInformation.ContainerName,
                    BlobName = azureBlobFileDownloadInformation.Name
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (AzureBlobSdkException sdke)
            {
                var errorMessage =
                    $"GetStreamHook: Error encountered when retrieving object {azureBlobFileDownloadInformation.Name} " +
                    $"from container {azureBlobFileDownloadInformation.ContainerName} in Azure Blob";

                // The note is added only when the inner exception is a RequestFailedException
                // whose code matches exactly, using an ordinal, case-sensitive comparison. The
                // message then ends with "in Azure Blob - blob is archived".
                if (sdke.InnerException is RequestFailedException rfe
                    && string.Equals(rfe.ErrorCode, BlobArchived))
                    errorMessage += " - blob is archived";

                ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, sdke);

                throw new FileDownloadException(errorMessage, sdke);
            }
        }

        protected override async Task<UploadFileResult> UploadFileHook(FileUploadInformation fileUploadInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var azureBlobFileUploadInformation = (AzureBlobFileUploadInformation) fileUploadInformation;
            // Another credential type fails this cast before the try block, so it is neither
            // logged nor wrapped.
            var azureBlobCredentials = (AzureBlobCredentials) azureBlobFileUploadInformation.Storage.StorageCredentials;

            try
            {
                var blobProperties = await _azureBlobRequestsFactory.CreateBlobRequest().UploadBlob(new BlobUploadParameters
                {
                    AzureBlobCredentials = azureBlobCredentials,
                    Stream = azureBlobFileUploadInformation.UploadStream, 
                    ContainerName = azureBlobFileUploadInformation.ContainerName,
                    BlobName = azureBlobFileUploadInformation.Name, 
                    BlobType = azureBlobFileUploadInformation.BlobType
                }, cancellationToken).ConfigureAwait(false);

                // Path joins container and blob name with '/', so container "docs" and blob
                // "a/b.txt" give "docs/a/b.txt". The blob type recorded is the one read back from
                // the returned properties.
                var uploadFileResult = new UploadFileResult
                {
                    FileSource = new AzureBlobFileSource
                    {
                        Container = azureBlobFileUploadInformation.ContainerName,
                        BlobType = blobProperties.GetBlobType()
                    },
                    FileOwner = FileOwner.AzureBlobFileOwner(),
                    Etag = blobProperties.TrimmedETag(),
                    Path = azureBlobFileUploadInformation.ContainerName + '/' + azureBlobFileUploadInformation.Name,
                    LastModifiedTime = blobProperties.GetLastModifiedTime()
                };

                return uploadFileResult;
            }
            catch (AzureBlobSdkException sdke)
            {
                var errorMessage =
                    $"UploadFileHook: Error encountered when uploading object " +
                    $"{azureBlobFileUploadInformation.Name} to container {azureBlobFileUploadInformation.ContainerName}" +
                    " in Azure Blob";

                ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, sdke);

                throw new FileUploadException(errorMessage, sdke);
            }
        }

        protected override async Task DeleteFileHook(FileDeleteInformation fileDeleteInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var azureBlobFileDeleteInformation = (AzureBlobFileDeleteInformation) fileDeleteInformation;
            // The container for the delete is taken from the file source rather than from the
            // delete information itself, so a FileSource of another type fails this cast.
            var fileSource = (AzureBlobFileSource) azureBlobFileDeleteInformation.FileSource;
            var azureBlobCredentials = (AzureBlobCredentials) azureBlobFileDeleteInformation.StorageCredentials;

            try
            {
                await _azureBlobRequestsFactory.CreateBlobRequest().DeleteBlob(new BlobOperationsParameters
                {
                    AzureBlobCredentials = azureBlobCredentials,
                    ContainerName = fileSource.Container,
                    BlobName = azureBlobFileDeleteInformation.Name
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (AzureBlobSdkException sdke)
            {
                var errorMessage =
                    $"DeleteFileHook: Error encountered when deleting object " +
                    $"{azureBlobFileDeleteInformation.Name} from container {fileSource.Container} in Azure Blob";

                ServiceLogger.LogException(LoggerName.FileOperations,
                    errorMessage, sdke);

                throw new FileDeleteException(errorMessage, sdke);
            }
        }

        /// <summary>
        /// Rename is a single RenameBlob call within one container. The result path is the
        /// container joined by '/' to the new name, and the ETag and time come from the returned
        /// properties.
        /// </summary>
        protected override async Task<RenameFileResult> RenameFileHook(FileRenameInformation fileRenameInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var azureBlobFileRenameInformation = (AzureBlobFileRenameInformation) fileRenameInformation;
            var fileSource = (AzureBlobFileSource) azureBlobFileRenameInformation.FileSource;
            var azureBlobCredentials = (AzureBlobCredentials) azureBlobFileRenameInformation.StorageCredentials;

            try
            {
                var blobProperties = await _azureBlobRequestsFactory.CreateBlobRequest().RenameBlob(new BlobRenameParameters
                {
                    AzureBlobCredentials = azureBlobCredentials,
                    ContainerName = fileSource.Container,
                    OldFileName = azureBlobFileRenameInformation.OldFileName,
                    NewFileName = azureBlobFileRenameInformation.NewFileName
                }, cancellationToken).ConfigureAwait(false);

                var renameFileResult = new AzureBlobRenameFileResult
                {
                    Etag = blobProperties.TrimmedETag(),
                    Path = fileSource.Container + '/' + azureBlobFileRenameInformation.NewFileName,
                    LastModifiedTime = blobProperties.GetLastModifiedTime()
                };

                return renameFileResult;
            }
            catch (AzureBlobSdkException sdke)
            {
                var errorMessage =
                    $"RenameFileHook: Error encountered when renaming object {azureBlobFileRenameInformation.OldFileName} " +
                    $"to {azureBlobFileRenameInformation.NewFileName} from container {fileSource.Container} in Azure Blob";

                ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, sdke);

                // Only SDK failures are logged and converted; cancellation and other exceptions
                // propagate unchanged.
                throw new FileRenameException(errorMessage, sdke);
            }
        }

        /// <summary>
        /// Returns an already completed task synchronously after the cancellation check, because
        /// Azure blobs need no metadata copy here.
        /// </summary>
        protected override Task CopyFileMetadataHook(CopyFileMetadataInformation copyFileMetadataInformation, 
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            return Task.CompletedTask;
        }
    }
}
