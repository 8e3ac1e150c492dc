/*
 * Implements the storage-specific hooks of FileOperationsService for Amazon S3: download, upload,
 * delete, rename and a metadata copy that does nothing. Each hook checks cancellation, casts the
 * generic information object to its S3 subtype and builds an S3 client from the factory with the
 * credentials it carries. An upload first removes any object already at the target key through the
 * same version-by-version deletion that DeleteFileHook does. It then sends the data with
 * TransferUtility, buffering non-seekable input in a temporary file, and lists the bucket to build
 * its result. Rename copies to the new key and then deletes the old key the same way, and SDK
 * failures are wrapped in the service's download, upload, delete or rename exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations
{
    /// <summary>
    /// Built from an S3 client factory, the information-builder factory handed to the base class,
    /// and a file API that is used only for temporary files during upload.
    /// </summary>
    internal sealed class AmazonS3FileOperationsService : FileOperationsService
    {
        private readonly IAmazonClientFactory _amazonClientFactory;
        private readonly IFileApi _fileApi;

        internal AmazonS3FileOperationsService(IAmazonClientFactory amazonClientFactory,
            IFileInformationBuilderFactory storageFileOperationsFactory,
            IFileApi fileApi)
            : base(storageFileOperationsFactory)
        {
            // Both dependencies are required, so a null argument fails at construction rather than
            // on the first file operation.
            _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        }

        protected override async Task<Stream> GetStreamHook(FileDownloadInformation fileDownloadInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // This is a direct cast outside the try block, so download information of another
            // storage type throws InvalidCastException here and is not wrapped as
            // FileDownloadException.
            var amazonS3FileDownloadInformation = (AmazonS3FileDownloadInformation) fileDownloadInformation;

            try
            {
                var amazonS3Client =
                    _amazonClientFactory.CreateAmazonS3Client(amazonS3FileDownloadInformation.AmazonS3Credentials,
                        cancellationToken);
                var getObjectRequest = new GetObjectRequest
                {
                    BucketName = amazonS3FileDownloadInformation.BucketName,
                    Key = amazonS3FileDownloadInformation.KeyName
                };

                // Only the response stream is handed back, and the caller reads and disposes it;
                // the response object itself is not disposed in this method.
                return (await amazonS3Client.GetObjectAsync(getObjectRequest, cancellationToken).ConfigureAwait(false))
                    .ResponseStream;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged. Without this clause the general Exception
                // handler below would turn it into a FileDownloadException.
                throw;
            }
            catch (WebException we)
            {
                // The handler's FileDownloadException is thrown and caught at once so that it can
                // go through GetStreamHookErrorMessage for logging. It is then replaced by a new
                // FileDownloadException whose inner exception is the original WebException.
                var webExceptionHandler = new WebExceptionHandler(we);

                try
                {
                    throw webExceptionHandler.CreateFileDownloadException();
                }
                catch (FileDownloadException fde)
                {
                    throw new FileDownloadException(GetStreamHookErrorMessage(amazonS3FileDownloadInformation, fde), we);
                }
            }
            catch (Exception e)
            {
                // Any other failure, S3 service errors included, is logged and wrapped, and the
                // original is kept as the inner exception.
                throw new FileDownloadException(GetStreamHookErrorMessage(amazonS3FileDownloadInformation, e), e);
            }
        }

        /// <summary>
        /// Builds the download error text, logs it and returns it. A missing key replaces the
        /// generic text; otherwise the bucket and key message stays.
        /// </summary>
        private static string GetStreamHookErrorMessage(AmazonS3FileDownloadInformation amazonS3FileDownloadInformation,
            Exception exception)
        {
            // For non-S3 exceptions the cast yields null, so the null-conditional comparison below
            // is false and the bucket-and-key text is kept.
            var amazonServiceException = exception as AmazonServiceException;
            var errorMessage = $"GetStreamHook: Error encountered when retrieving object " +
                               $"{amazonS3FileDownloadInformation.KeyName} from bucket {amazonS3FileDownloadInformation.BucketName}";

            if (amazonServiceException?.ToErrorCode() == AmazonServiceExceptionCode.NoSuchKey)
                errorMessage = $"GetStreamHook: The file {amazonS3FileDownloadInformation.KeyName} does not exist.";

            // Whenever the cast above succeeded, the S3 exception and the original are the same
            // object, so the original exception is always what gets logged.
            ServiceLogger.LogException(LoggerName.FileOperations,
                errorMessage, amazonServiceException ?? exception);

            return errorMessage;
        }

        protected override async Task<UploadFileResult> UploadFileHook(FileUploadInformation fileUploadInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var amazonS3Client =
                _amazonClientFactory.CreateAmazonS3Client(fileUploadInformation.Storage.StorageCredentials,
                    cancellationToken);
            // Both casts run before the try block, so a wrong source or information type surfaces
            // as InvalidCastException rather than FileUploadException.
            var s3Source = (AmazonS3Source) fileUploadInformation.Storage.Source;
            var s3FileUploadInformation = (AmazonS3FileUploadInformation) fileUploadInformation;

            // Runs outside the try block, so its own FileUploadException passes straight to the
            // caller, and this happens before any temporary file exists.
            await DeleteFileIfAlreadyExists(amazonS3Client, fileUploadInformation, cancellationToken)
                .ConfigureAwait(false);

            string tempFilePath = null;

            try
            {
                // TransferUtility is given a seekable stream. Non-seekable input is copied to a
                // temporary file, the file stream is rewound to 0 after the copy, and the upload
                // reads from that file; without the rewind it would start reading at the end of
                // the copied data.
                if (!fileUploadInformation.UploadStream.CanSeek)
                {
                    tempFilePath = _fileApi.CreateTempFile();
                    await using (var tempStream = _fileApi.CreateFileStream(tempFilePath, 
                               FileMode.Open, FileAccess.ReadWrite))
                    {
                        await fileUploadInformation.UploadStream.CopyToAsync(tempStream, 
                            cancellationToken).ConfigureAwait(false);
                        tempStream.Position = 0;

                        var uploadRequest = new TransferUtilityUploadRequest
                        {
                            BucketName = s3Source.BucketName,
                            Key = s3FileUploadInformation.FilePath,
                            InputStream = tempStream
                        };

                        using var fileTransferUtility = new TransferUtility(amazonS3Client);
                        await fileTransferUtility.UploadAsync(uploadRequest, cancellationToken)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    var uploadRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = s3Source.BucketName,
                        Key = s3FileUploadInformation.FilePath,
                        InputStream = fileUploadInformation.UploadStream
                    };

                    using var fileTransferUtility = new TransferUtility(amazonS3Client);
                    await fileTransferUtility.UploadAsync(uploadRequest, cancellationToken)
                        .ConfigureAwait(false);
                }

                // The result is read back by listing the bucket rather than taken from the upload
                // response. If nothing is listed, the AmazonServiceException thrown there is
                // wrapped by the handler below.
                return await GetAmazonS3UploadFileResult(amazonS3Client, s3FileUploadInformation,
                    s3Source.BucketName, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is AmazonServiceException or IOException)
            {
                // Only S3 service and I/O errors are wrapped, and unlike the download path nothing
                // is logged here. Cancellation and any other exception propagate unchanged.
                var fileUploadException = new FileUploadException(
                    $"Error encountered on server when writing an object to Amazon S3", e);

                throw fileUploadException;
            }
            finally
            {
                // Runs on success and on failure alike; tempFilePath stays null for seekable
                // streams, so nothing is deleted in that case.
                if (!tempFilePath.IsNullOrWhiteSpace())
                    _fileApi.SafeDelete(tempFilePath);
            }
        }

        /// <summary>
        /// Probes the key with GetObject first. NoSuchKey means there is nothing to delete, any
        /// other service error is logged and becomes FileUploadException, and an object that is
        /// found is removed through DeleteFileHook, whose FileDeleteException is rewrapped as
        /// FileUploadException.
        /// </summary>
        private async Task DeleteFileIfAlreadyExists(IAmazonS3 amazonS3Client,
            FileUploadInformation fileUploadInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var s3Source = (AmazonS3Source)fileUploadInformation.Storage.Source;
            var s3FileUploadInformation = (AmazonS3FileUploadInformation)fileUploadInformation;

            try
            {
                // The response is disposed at once, because the call only serves as an existence
                // check and its body is never read.
                using var existingObjectResponse = await amazonS3Client.GetObjectAsync(new GetObjectRequest
                {
                    BucketName = s3Source.BucketName,
                    Key = s3FileUploadInformation.FilePath
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (AmazonServiceException ase)
            {
                if (ase.ToErrorCode() == AmazonServiceExceptionCode.NoSuchKey)
                    return;

                ServiceLogger.LogError(LoggerName.FileOperations,
                    "An error occurred during the request of deleting existent file");

                throw new FileUploadException("An error occurred during the request of deleting existent file",
                    ase);
            }

            try
            {
                // A delete information is built from the upload's credentials, bucket and key so
                // that DeleteFileHook removes each listed version of the existing object.
                await DeleteFileHook(new AmazonS3FileDeleteInformation
                {
                    StorageCredentials = fileUploadInformation.Storage.StorageCredentials,
                    Source = new AmazonS3Source {BucketName = s3Source.BucketName},
                    KeyName = s3FileUploadInformation.FilePath
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (FileDeleteException fde)
            {
                throw new FileUploadException("Unable to delete existent file", fde);
            }
        }

        private static async Task<UploadFileResult> GetAmazonS3UploadFileResult(
            IAmazonS3 amazonS3Client, AmazonS3FileUploadInformation amazonS3FileUploadInformation,
            string bucketName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var s3Object = await GetS3Object(amazonS3Client, amazonS3FileUploadInformation.FilePath,
                bucketName, cancellationToken).ConfigureAwait(false);

            // ParentFolderPath is the directory part of the listed key as returned by
            // Path.GetDirectoryName. For example, "dir/sub/a.txt" gives "dir/sub", with the
            // platform's separator on Windows, and a key without "/" gives an empty string. The
            // last-modified time is converted to UTC.
            var uploadFileResult = new UploadFileResult
            {
                FileSource = new AmazonS3FileSource
                {
                    ParentFolderPath = Path.GetDirectoryName(s3Object.Key)
                },
                FileOwner = FileOwner.AmazonFileOwner(),
                Etag = s3Object.TrimmedETag(),
                Path = amazonS3FileUploadInformation.FilePath,
                LastModifiedTime = s3Object.LastModified.ToUniversalTime()
            };

            return uploadFileResult;
        }

        /// <summary>
        /// Lists the bucket with the file path as prefix and takes the first object returned. S3
        /// lists keys in ascending order, so an exact key comes before longer keys that share it as
        /// a prefix, such as "a.txt" before "a.txt.bak". When nothing is returned it throws
        /// AmazonServiceException.
        /// </summary>
        private static async Task<S3Object> GetS3Object(IAmazonS3 amazonS3Client, string filePath,
            string bucketName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var listRequest = new ListObjectsV2Request
            {
                BucketName = bucketName,
                Prefix = filePath
            };
            var listResponse = await amazonS3Client.ListObjectsV2Async(listRequest, cancellationToken).ConfigureAwait(false);
            var s3Object = listResponse.S3Objects.FirstOrDefault();
            if (s3Object == null)
            {
                throw new AmazonServiceException($"File {filePath} not found.");
            }

            return s3Object;
        }

        /// <summary>
        /// Lists versions under the key as prefix and issues one DeleteObject call per version id,
        /// always with the requested key name, checking cancellation before each call. An empty
        /// listing deletes nothing and does not fail. Only AmazonServiceException is wrapped as
        /// FileDeleteException, while a cast failure or cancellation propagates as is.
        /// </summary>
        protected override async Task DeleteFileHook(FileDeleteInformation fileDeleteInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var amazonS3FileDeleteInformation = (AmazonS3FileDeleteInformation) fileDeleteInformation;
            var amazonS3Client = _amazonClientFactory.CreateAmazonS3Client(
                amazonS3FileDeleteInformation.StorageCredentials, cancellationToken);

            try
            {
                var versionResponse = await amazonS3Client.ListVersionsAsync(new ListVersionsRequest
                {
                    BucketName = amazonS3FileDeleteInformation.Source.BucketName,
                    Prefix = amazonS3FileDeleteInformation.KeyName
                }, cancellationToken).ConfigureAwait(false);

                foreach (var s3ObjectVersion in versionResponse.Versions)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await amazonS3Client.DeleteObjectAsync(amazonS3FileDeleteInformation.Source.BucketName,
                        amazonS3FileDeleteInformation.KeyName, s3ObjectVersion.VersionId,
                        cancellationToken).ConfigureAwait(false);
                }
            }
            catch (AmazonServiceException exception)
            {
                throw new FileDeleteException("Failed to delete file from S3", exception);
            }
        }

        /// <summary>
        /// S3 offers no rename, so the object is copied to a new key in the same bucket, and then
        /// the old key's versions are removed through DeleteFileHook, which runs only after the
        /// copy has succeeded.
        /// </summary>
        protected override async Task<RenameFileResult> RenameFileHook(FileRenameInformation fileRenameInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var s3RenameFileInformation = (AmazonS3FileRenameInformation) fileRenameInformation;
            var amazonS3Client = _amazonClientFactory.CreateAmazonS3Client(
                s3RenameFileInformation.StorageCredentials, cancellationToken);

            try
            {
                // Only the last segment of the key is swapped for the new name. For example,
                // with "dir/a/a" and new name "b", the result is "dir/a/b".
                var newKeyName = s3RenameFileInformation.KeyName.Remove(
                    s3RenameFileInformation.KeyName.Length - Path.GetFileName(s3RenameFileInformation.KeyName ?? string.Empty).Length)
                    + s3RenameFileInformation.NewFileName;

                // Source and destination bucket are the same; only the key changes.
                var copyResponse = await amazonS3Client.CopyObjectAsync(s3RenameFileInformation.Source.BucketName,
                    s3RenameFileInformation.KeyName, s3RenameFileInformation.Source.BucketName, newKeyName,
                    cancellationToken).ConfigureAwait(false);

                // A null copy response is reported as a rename failure with no inner exception.
                if (copyResponse == null)
                    throw FileOperationsService.GetFileRenameException(fileRenameInformation, "S3", null);

                var deleteFileInformation = new AmazonS3FileDeleteInformation
                {
                    FileSource = s3RenameFileInformation.FileSource,
                    Source = s3RenameFileInformation.Source,
                    StorageCredentials = s3RenameFileInformation.StorageCredentials,
                    KeyName = s3RenameFileInformation.KeyName
                };

                await DeleteFileHook(deleteFileInformation, cancellationToken).ConfigureAwait(false);

                // The ETag and time come from the copy response. LastModified is a string there,
                // so it is parsed with the current culture and then converted to UTC.
                return new S3RenameFileResult
                {
                    Etag = copyResponse.TrimmedETag(),
                    Path = newKeyName,
                    LastModifiedTime = DateTime.Parse(copyResponse.LastModified).ToUniversalTime()
                };
            }
            catch (Exception e) when (e is AmazonServiceException or FileDeleteException)
            {
                // Service errors from the copy and delete failures from DeleteFileHook become the
                // base class's rename exception for storage "S3"; other exceptions propagate
                // unchanged.
                throw FileOperationsService.GetFileRenameException(fileRenameInformation, "S3", e);
            }
        }

        /// <summary>
        /// S3 metadata copy has no work to do beyond the cancellation check.
        /// </summary>
        protected override async Task CopyFileMetadataHook(CopyFileMetadataInformation copyFileMetadataInformation, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await Task.CompletedTask;
        }
    }
}
