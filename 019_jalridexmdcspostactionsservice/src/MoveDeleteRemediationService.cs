/*
 * Moves or deletes a file through the file operations service created for each storage's type.
 * MoveFile first resolves the destination storage by id and refuses a destination equal to the
 * source. It then streams the source file into an upload, rewrites the DB record's path and hash
 * from the upload result, copies metadata in one storage case, and deletes the source last.
 * Download, upload and delete failures come back as MoveFilePostActionException. DeleteFile wraps
 * delete failures as DeleteFilePostActionException.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

public sealed class MoveDeleteRemediationService : IMoveDeleteRemediationService
{
    private readonly IFileOperationsServiceFactory _fileOperationsServiceFactory;
    private readonly IStorageProvider _storageProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IFileInformationBuilderFactory _fileInformationBuilderFactory;

    public MoveDeleteRemediationService(IFileOperationsServiceFactory fileOperationsServiceFactory, IStorageProvider storageProvider, IFileProvider fileProvider, IFileInformationBuilderFactory fileInformationBuilderFactory)
    {
        _fileOperationsServiceFactory = fileOperationsServiceFactory ?? throw new ArgumentNullException(nameof(fileOperationsServiceFactory));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _fileInformationBuilderFactory = fileInformationBuilderFactory ?? throw new ArgumentNullException(nameof(fileInformationBuilderFactory));
    }
    
    public async Task<UploadFileResult> MoveFile(Storage sourceStorage, File sourceFile, MoveRemediationStorageConfig remediationStorageConfig, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A missing destination storage record becomes MissingDbRecordException, which the
        // handlers wrap in PostActionException.
        var destinationStorage = await _storageProvider.GetById(remediationStorageConfig.StorageId, cancellationToken).ConfigureAwait(false);
        if (destinationStorage is null)
        {
            throw new MissingDbRecordException($"Failed to process file because DB record is missing: {remediationStorageConfig.StorageId}", MissingPrerequisite.Storage);
        }

        // This check sits outside the try block and runs before any stream is opened, so nothing
        // is read or written on this path.
        if (sourceStorage.IsDestinationStorageSameAsSource(destinationStorage))
        {
            throw new MoveFilePostActionException($"Unable to move using the same source and destination - {destinationStorage.Name}");
        }

        // Two separate services are created because the source and destination storages may have
        // different storage types.
        var destinationStorageOperations = _fileOperationsServiceFactory.CreateFileOperationsService(destinationStorage.StorageType);
        var sourceStorageOperations = _fileOperationsServiceFactory.CreateFileOperationsService(sourceStorage.StorageType);
        
        try
        {
            // The stream is disposed when the try block ends, so it stays open until after the
            // source file is deleted.
            await using var sourceFileStream = await sourceStorageOperations.GetStream(sourceStorage, sourceFile, cancellationToken).ConfigureAwait(false);

            var fileInformationBuilder = _fileInformationBuilderFactory.CreateFileInformationBuilder(destinationStorage.StorageType);
            var fileUploadInformation = await fileInformationBuilder.CreateUploadFileInformation(sourceFile, destinationStorage, sourceStorage.Source, sourceFileStream, fileInformationBuilder.CreateMoveDestinationConfig(remediationStorageConfig)).ConfigureAwait(false);
            
            var uploadFileResult = await destinationStorageOperations.UploadFile(fileUploadInformation, cancellationToken).ConfigureAwait(false);
            
            // The DB record is updated before the source is deleted. If the delete then fails, the
            // record already holds the new path and Etag while the source file still exists.
            await UpdateFileEntryWithNewPathAndHash(sourceFile.Id, uploadFileResult, cancellationToken).ConfigureAwait(false);
            await CopyFileMetadata(sourceStorage, destinationStorage, sourceStorageOperations, sourceFile, uploadFileResult, cancellationToken).ConfigureAwait(false);
            
            // Deleting the source comes last, so a failed download or upload leaves the source
            // file in place.
            await sourceStorageOperations.DeleteFile(sourceStorage, sourceFile, cancellationToken).ConfigureAwait(false);

            return uploadFileResult;
        }
        catch (FileUploadException ex)
        {
            throw new MoveFilePostActionException($"Failed to upload file to storage {destinationStorage.Name}", ex);
        }
        catch (FileDeleteException ex)
        {
            throw new MoveFilePostActionException($"Failed to remove file from storage {sourceStorage.Name}", ex);
        }
        catch (FileDownloadException ex)
        {
            throw new MoveFilePostActionException($"Failed to download file {sourceFile.Path} from storage {sourceStorage.Name}", ex);
        }
    }

    /// <summary>
    /// Only removes the file from storage. Any DB or mapping changes are left to the caller.
    /// </summary>
    public async Task DeleteFile(Storage sourceStorage, File sourceFile, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var sourceStorageOperations = _fileOperationsServiceFactory.CreateFileOperationsService(sourceStorage.StorageType);

        try
        {
            await sourceStorageOperations.DeleteFile(sourceStorage, sourceFile, cancellationToken).ConfigureAwait(false);
        }
        catch (FileDeleteException ex)
        {
            throw new DeleteFilePostActionException($"Failed to remove file from storage {sourceStorage.Name}", ex);
        }
    }
    
    private async Task UpdateFileEntryWithNewPathAndHash(string sourceFileId, UploadFileResult uploadFileResult, CancellationToken cancellationToken)
    {
        // The upload's Etag is stored as the file's hash alongside its new path.
        await _fileProvider.Update(sourceFileId, FileUpdateDefinitions.FilePathAndHash(uploadFileResult.Etag, uploadFileResult.Path), cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Runs only when IsSameStorage reports true, which is a different check from
    /// IsDestinationStorageSameAsSource above. A CopyFileMetadataException is logged and swallowed,
    /// so the move still succeeds without metadata.
    /// </summary>
    private static async Task CopyFileMetadata(Storage sourceStorage, Storage destinationStorage, IFileOperationsService sourceStorageOperations, FileBase sourceFile, UploadFileResult destinationFileUploadResult, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (!destinationStorage.IsSameStorage(sourceStorage))
        {
            return;
        }
        
        try
        {
            await sourceStorageOperations.CopyFileMetadata(sourceStorage, destinationStorage, sourceFile, destinationFileUploadResult.FileOwner, destinationFileUploadResult.FileSource, cancellationToken).ConfigureAwait(false);
        }
        catch (CopyFileMetadataException ex)
        {
            jalridex.mdcs.common.ServiceLogger.LogException(jalridex.mdcs.common.LoggerName.MdclnPostActions, $"Failed to copy metadata for file {sourceFile.GetLogInfo()} when moving it to the {destinationStorage.GetLogInfo()} ", ex);
        }
    }
}
