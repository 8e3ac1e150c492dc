/*
 * Undoes the encryption of an original file in storage. The CDR mapping is checked first. The
 * encrypted object is then downloaded and decrypted into a local temp file, the object is renamed
 * to "<name>_temp", and the decrypted content is uploaded under the original name. Metadata is
 * copied across, and the "_temp" object is deleted. The decrypt status in the file store moves to
 * InProgress and ends as Completed or Failed. Each storage helper turns its own exception into
 * RevertEncryptedFilePostActionException carrying a Result code, which the entry method returns as
 * a Failed event instead of throwing. Upload and metadata failures try to rename the "_temp"
 * object back, and the local temp file is removed in every case.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;
using FileModel = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal sealed class RevertEncryptedFileHandler : IRevertEncryptedFileHandler
{
    private readonly IFileProvider _fileProvider;

    private readonly ICdrFileMappingsProvider _cdrFileMappingsProvider;

    private readonly IFileOperationsServiceFactory _fileOperationsServiceFactory;

    private readonly IManagedAesFactory _managedAesFactory;

    private readonly IFileApi _fileApi;

    private readonly IFileInformationBuilderFactory _fileInformationBuilderFactory;

    private readonly IFileIdentityProvider _fileIdentityProvider;

    private readonly IPostActionCdrFileMappingHelper _postActionCdrFileMappingHelper;

    public RevertEncryptedFileHandler(
        IFileProvider fileProvider,
        ICdrFileMappingsProvider cdrFileMappingsProvider,
        IFileOperationsServiceFactory fileOperationsServiceFactory,
        IManagedAesFactory managedAesFactory,
        IFileApi fileApi,
        IFileInformationBuilderFactory fileInformationBuilderFactory,
        IFileIdentityProvider fileIdentityProvider,
        IPostActionCdrFileMappingHelper postActionCdrFileMappingHelper)
    {
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _cdrFileMappingsProvider =
            cdrFileMappingsProvider ?? throw new ArgumentNullException(nameof(cdrFileMappingsProvider));
        _fileOperationsServiceFactory = fileOperationsServiceFactory ??
                                        throw new ArgumentNullException(nameof(fileOperationsServiceFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        _fileInformationBuilderFactory = fileInformationBuilderFactory ??
                                         throw new ArgumentNullException(nameof(fileInformationBuilderFactory));
        _fileIdentityProvider =
            fileIdentityProvider ?? throw new ArgumentNullException(nameof(fileIdentityProvider));
        _postActionCdrFileMappingHelper = postActionCdrFileMappingHelper ??
                                          throw new ArgumentNullException(nameof(postActionCdrFileMappingHelper));
    }


    /// <summary>
    /// Expected failures come back as a Failed event rather than an exception. Other exception
    /// types leave the method without writing a status or building an event, though the finally
    /// block still removes the temp file.
    /// </summary>
    public async Task<RevertEncryptedFileCompleteEvent> RevertEncryptedFile(PostActionData postActionData,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var file = postActionData.File;
        var scan = postActionData.Scan;
        var storage = postActionData.Storage;

        var tempDecryptedFilePath = string.Empty;
        // Captured before the path is given the "_temp" suffix further down, so the returned event
        // always carries the original path.
        var originalPath = file.Path;

        try
        {
            var cdrMappingResult =
                await _cdrFileMappingsProvider.GetLatestByFilePathAndHash(file.Path, file.Hash, cancellationToken)
                    .ConfigureAwait(false);
            // With no mapping for this path and hash, the file is treated as never sanitized.
            if (cdrMappingResult == null) throw new RevertEncryptedFilePostActionException(Result.FailedFileNotSanitized);

            // A mapping that already records a decrypted file counts as done. The status is set to
            // Completed and Success is returned without touching storage.
            if (cdrMappingResult.DecryptedFile != null)
            {
                await SetDecryptionStatus(DecryptStatus.Completed, file.Id, cancellationToken).ConfigureAwait(false);
                return GetRevertEncryptedFileCompleteEvent(DecryptStatus.Completed, Result.Success, file.Id,
                    originalPath);
            }

            var (cdrType, cdrMapping) =
                await _postActionCdrFileMappingHelper.GetFileCdrMappingMatch(file);
            // The method continues when the helper classifies the file as Encrypted or when the
            // returned mapping has an EncryptedFile. It fails only when neither holds.
            if (cdrType != FileTypeEnum.Encrypted && cdrMapping.EncryptedFile == null)
                throw new RevertEncryptedFilePostActionException(Result.FailedFileNotEncrypted);

            // InProgress is written before any storage work, and the catch block and the success
            // path both overwrite it.
            await _fileProvider.Update(file.Id, FileUpdateDefinitions.SetDecryptStatus(DecryptStatus.InProgress),
                cancellationToken).ConfigureAwait(false);

            var fileOperationsService =
                _fileOperationsServiceFactory.CreateFileOperationsService(storage.StorageType);

            // Decrypted content is staged in a local temp file rather than in memory.
            tempDecryptedFilePath = _fileApi.CreateTempFile();
            await using var encryptedFileStream =
                await DownloadEncryptedFile(fileOperationsService, storage, file, cancellationToken)
                    .ConfigureAwait(false);
            await using var decryptedStream =
                await DecryptFile(encryptedFileStream, tempDecryptedFilePath, file, cancellationToken)
                    .ConfigureAwait(false);
            // The download and decryption happen before this rename, so failing in them leaves
            // storage unchanged. The rename frees the original name for the upload.
            var renameFileResult = await RenameFile(fileOperationsService, storage, file, file.Name + "_temp",
                cancellationToken).ConfigureAwait(false);
            // Identity records are added for the renamed object and, after the upload, for the new
            // object. The real-time flag is taken from the scan type.
            await _fileIdentityProvider.Add(
                renameFileResult.CreateFileIdentity(storage.Id, scan.ScanType.IsRealTimeProcessing()),
                cancellationToken).ConfigureAwait(false);
            var uploadFileResult =
                await UploadDecryptedFile(fileOperationsService, storage, file, decryptedStream, cancellationToken)
                    .ConfigureAwait(false);

            await _fileIdentityProvider.Add(
                uploadFileResult.CreateFileIdentity(storage.Id, scan.ScanType.IsRealTimeProcessing()),
                cancellationToken).ConfigureAwait(false);

            await CopyFileMetadata(fileOperationsService, storage, file, uploadFileResult, cancellationToken)
                .ConfigureAwait(false);


            // Points the in-memory record at the encrypted copy so DeleteFile removes that copy
            // and not the uploaded one. For example, Name "report.pdf" and Path "/docs/report.pdf"
            // become "report.pdf_temp" and "/docs/report.pdf_temp".
            file.Name += "_temp";
            file.Path += "_temp";

            await DeleteFile(fileOperationsService, storage, file, cancellationToken).ConfigureAwait(false);
            await SetDecryptionStatus(DecryptStatus.Completed, file.Id, cancellationToken).ConfigureAwait(false);
            return GetRevertEncryptedFileCompleteEvent(DecryptStatus.Completed, Result.Success, file.Id, originalPath);
        }
        catch (RevertEncryptedFilePostActionException e)
        {
            // The Result code comes from whichever helper failed and is copied into the returned
            // event.
            await SetDecryptionStatus(DecryptStatus.Failed, file.Id, cancellationToken).ConfigureAwait(false);
            return GetRevertEncryptedFileCompleteEvent(DecryptStatus.Failed, e.Result, file.Id,
                originalPath);
        }
        finally
        {
            // A failed removal of the local temp file is only logged, so it never changes the
            // returned event.
            if (!_fileApi.SafeDelete(tempDecryptedFilePath))
                ServiceLogger.LogError(LoggerName.DebugWindowsEvent, "Failed to remove local temporary file");
        }
    }

    private async Task SetDecryptionStatus(DecryptStatus decryptStatus, string fileId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _fileProvider.Update(fileId, FileUpdateDefinitions.SetDecryptStatus(decryptStatus),
            cancellationToken).ConfigureAwait(false);
    }

    private static RevertEncryptedFileCompleteEvent GetRevertEncryptedFileCompleteEvent(DecryptStatus decryptStatus,
        Result result, string fileId, string filePath) =>
        new()
        {
            DecryptStatus = decryptStatus,
            FileId = fileId,
            FilePath = filePath,
            Result = result
        };

    /// <summary>
    /// Also used by both rollbacks. A failed rollback rename therefore reports
    /// FailedToRenameEncryptedFile instead of the upload or metadata code.
    /// </summary>
    private static async Task<RenameFileResult> RenameFile(IFileOperationsService fileOperationsService,
        Storage storage, FileBase file, string newFileName, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            return await fileOperationsService.RenameFile(storage, file,
                newFileName, cancellationToken).ConfigureAwait(false);
        }
        catch (FileRenameException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to rename file {file.GetLogInfo()} to {newFileName}.", e);
            throw new RevertEncryptedFilePostActionException(Result.FailedToRenameEncryptedFile);
        }
    }

    private static async Task<Stream> DownloadEncryptedFile(IFileOperationsService fileOperationsService,
        Storage storage, FileModel file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            return await fileOperationsService.GetStream(storage, file, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (FileDownloadException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to download encrypted file {file.GetLogInfo()} from storage.", e);
            throw new RevertEncryptedFilePostActionException(Result.FailedToDownloadEncryptedFile);
        }
    }

    /// <summary>
    /// Both cryptographic and I/O errors map to the same FailedToDecryptFile result.
    /// </summary>
    private async Task<Stream> DecryptFile(Stream encryptedFileStream,
        string tempDecryptedFilePath, FileBase file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            return await DecryptFileStream(encryptedFileStream, tempDecryptedFilePath, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (CryptographicException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to decrypt file {file.GetLogInfo()} because the encrypted file is missing", e);
            throw new RevertEncryptedFilePostActionException(Result.FailedToDecryptFile);
        }
        catch (IOException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to decrypt file {file.GetLogInfo()}.", e);
            throw new RevertEncryptedFilePostActionException(Result.FailedToDecryptFile);
        }
    }

    /// <summary>
    /// Opens the existing temp file with FileMode.Open, which works because CreateTempFile already
    /// made it. The decrypting stream is copied into it, and the open file stream is returned to
    /// the caller, who disposes it. The cleanup action comes from DecryptStream's out parameter and
    /// runs in finally, after the crypto stream has been disposed at the end of the try block.
    /// </summary>
    private async Task<Stream> DecryptFileStream(Stream encryptedFileStream,
        string tempDecryptedFilePath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Action cleanup = null;
        var aes = _managedAesFactory.CreateManagedAes();
        var decryptedFileStream =
            _fileApi.CreateFileStream(tempDecryptedFilePath, FileMode.Open, FileAccess.ReadWrite);
        try
        {
            await using var cryptoStream = aes.DecryptStream(encryptedFileStream, out cleanup);
            await cryptoStream.CopyToAsync(decryptedFileStream, cancellationToken).ConfigureAwait(false);
            return decryptedFileStream;
        }
        finally
        {
            cleanup?.Invoke();
        }
    }

    /// <summary>
    /// Also used to remove the uploaded copy during the metadata rollback. A failure there reports
    /// FailedToDeleteEncryptedFile and stops the rollback before the rename back.
    /// </summary>
    private static async Task DeleteFile(IFileOperationsService fileOperationsService, Storage storage,
        FileModel file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            await fileOperationsService.DeleteFile(storage, file, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (FileDeleteException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to delete file {file.GetLogInfo()} from storage.", e);
            throw new RevertEncryptedFilePostActionException(Result.FailedToDeleteEncryptedFile);
        }
    }

    private async Task<UploadFileResult> UploadDecryptedFile(IFileOperationsService fileOperationsService,
        Storage storage, FileModel file, Stream decryptedStream, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The length is read before the upload consumes the stream, and it becomes the stored
            // size together with the upload Etag as the hash.
            var decryptedFileSize = decryptedStream.Length;
            var fileInformation = _fileInformationBuilderFactory.CreateFileInformationBuilder(storage.StorageType)
                .CreateSameStorageUploadFileInformation(file, storage, decryptedStream);
            var uploadFileResult = await fileOperationsService.UploadFile(fileInformation, cancellationToken)
                .ConfigureAwait(false);
            await _fileProvider.Update(file.Id,
                    FileUpdateDefinitions.HashAndSize(uploadFileResult.Etag, decryptedFileSize),
                    cancellationToken)
                .ConfigureAwait(false);
            await UpdateDecryptedFileMapping(storage, file, uploadFileResult, cancellationToken).ConfigureAwait(false);
            return uploadFileResult;
        }
        catch (FileUploadException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to upload decrypted file {file.GetLogInfo()} to storage.", e);

            // The "_temp" object is renamed back to the original name.
            var tempFile = file.DeepCopy();
            tempFile.Name += "_temp";
            tempFile.Path += "_temp";
            // The rename works on a deep copy, so the caller's record keeps its original name and
            // path.
            await RenameFile(fileOperationsService, storage, tempFile, file.Name, cancellationToken)
                .ConfigureAwait(false);

            throw new RevertEncryptedFilePostActionException(Result.FailedToUploadDecryptedFile);
        }
    }

    /// <summary>
    /// The target is a deep copy whose FileSource is updated from the upload result. Its owner and
    /// source are passed with the unchanged original record.
    /// </summary>
    private static async Task CopyFileMetadata(IFileOperationsService fileOperationsService, Storage storage,
        FileModel file, UploadFileResult uploadFileResult, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var decryptedFile = file.DeepCopy();
        decryptedFile.FileSource.UpdateFileSource(uploadFileResult.FileSource);
        try
        {
            await fileOperationsService.CopyFileMetadata(storage, storage, file, decryptedFile.FileOwner,
                decryptedFile.FileSource, cancellationToken).ConfigureAwait(false);
        }
        catch (CopyFileMetadataException e)
        {
            ServiceLogger.LogException(LoggerName.DebugWindowsEvent,
                $"Failed to copy metadata from encrypted file {file.GetLogInfo()} to decrypted file.", e);

            await RollbackIfMetadataCopyFailed(fileOperationsService, storage, file, uploadFileResult,
                cancellationToken).ConfigureAwait(false);

            throw new RevertEncryptedFilePostActionException(Result.FailedToCopyFileMetadata);
        }
    }

    /// <summary>
    /// Deletes the uploaded object first, which is addressed through a copy carrying the upload's
    /// FileSource. It then renames "_temp" back to the original name, and if the delete fails, the
    /// rename is not attempted.
    /// </summary>
    private static async Task RollbackIfMetadataCopyFailed(IFileOperationsService fileOperationsService,
        Storage storage, FileModel file, UploadFileResult uploadFileResult, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var fileCopy = file.DeepCopy();
        fileCopy.FileSource.UpdateFileSource(uploadFileResult.FileSource);
        await DeleteFile(fileOperationsService, storage, fileCopy, cancellationToken)
            .ConfigureAwait(false);
        var tempFile = file.DeepCopy();
        tempFile.Name += "_temp";
        tempFile.Path += "_temp";
        await RenameFile(fileOperationsService, storage, tempFile, file.Name, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Looks the mapping up by the encrypted-file path and hash, using the record's original path.
    /// When no mapping exists, the method returns without error and the upload still counts as
    /// successful.
    /// </summary>
    private async Task UpdateDecryptedFileMapping(Storage storage, FileBase file, UploadFileResult uploadFileResult,
        CancellationToken cancellationToken)
    {
        var cdrMapping = await _cdrFileMappingsProvider
            .GetByEncryptedFilePathAndHash(file.Path, file.Hash, cancellationToken).ConfigureAwait(false);

        if (cdrMapping == null) return;

        // Records the decrypted object at the original path with the upload Etag. This fills in
        // the DecryptedFile that RevertEncryptedFile checks before doing any work.
        var decryptedFileMapping = new FileMapping
        {
            StorageId = storage.Id,
            Path = file.Path,
            Etag = uploadFileResult.Etag
        };

        await _cdrFileMappingsProvider
            .UpdateFileMapping(cdrMapping.Id, CdrFileMappingsUpdateDefinitions.SetDecryptedFileMapping(decryptedFileMapping),
                cancellationToken).ConfigureAwait(false);
    }
}
