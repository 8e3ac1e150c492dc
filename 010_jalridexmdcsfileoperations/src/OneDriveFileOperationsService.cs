/*
 * Carries out OneDrive and SharePoint file operations through Graph request factories. Each hook
 * casts the base information to its OneDrive form and runs one request with Execute. Download,
 * delete and rename address an item by drive id and item id taken from the file source. Upload may
 * first resolve a drive from the user, and it copies a non-seekable stream to a temporary file
 * before sending it. Graph failures are logged and rethrown inside the exception type for that
 * operation.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// OneDrive and SharePoint file handler over Microsoft Graph; items are addressed by drive and item
/// IDs. Graph failures leave it as the matching file operation exception with the cause attached.
/// </summary>
internal sealed class OneDriveFileOperationsService : FileOperationsService
{
    private readonly IDriveRequestsFactory _driveRequestsFactory;
    private readonly IOneDriveFileOperationsRequestsFactory _oneDriveFileOperationsRequestsFactory;
    /// <summary>
    /// Creates, opens and deletes the temporary file used to hold non-seekable upload streams.
    /// </summary>
    private readonly IFileApi _fileApi;

    internal OneDriveFileOperationsService(IGraphServiceClientFactory graphServiceClientFactory,
        IDriveRequestsFactory driveRequestsFactory,
        IDriveItemsRequestsFactory driveItemsRequestsFactory,
        IOneDriveFileOperationsRequestsFactory oneDriveFileOperationsRequestsFactory,
        IFileInformationBuilderFactory storageFileOperationsFactory,
        IFileApi fileApi) : base(storageFileOperationsFactory)
    {
        ArgumentNullException.ThrowIfNull(graphServiceClientFactory);
        ArgumentNullException.ThrowIfNull(driveItemsRequestsFactory);
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
        _oneDriveFileOperationsRequestsFactory = oneDriveFileOperationsRequestsFactory ?? throw new ArgumentNullException(nameof(oneDriveFileOperationsRequestsFactory));
        _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
    }

    protected override async Task<Stream> GetStreamHook(FileDownloadInformation fileDownloadInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Throws InvalidCastException if a builder for another storage type produced the
        // information.
        var oneDriveFileDownloadInformation = (OneDriveFileDownloadInformation)fileDownloadInformation;
        var fileSource = oneDriveFileDownloadInformation.FileSource;
        try
        {
            // Only MicrosoftGraphStorageException is translated; any other exception, including a
            // cancellation, passes through unchanged.
            return await _oneDriveFileOperationsRequestsFactory
                .DownloadFile(fileSource.DriveId, fileSource.DriveItemId, oneDriveFileDownloadInformation.OneDriveCredentials)
                .Execute(cancellationToken).ConfigureAwait(false);
        }
        catch (MicrosoftGraphStorageException e)
        {
            var errorMessage = $"GetStreamHook: Error encountered when retrieving item {fileSource.DriveItemId} from drive {fileSource.DriveId}";
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e);
            throw new FileDownloadException(errorMessage, e);
        }
    }

    protected override async Task<UploadFileResult> UploadFileHook(FileUploadInformation fileUploadInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var oneDriveFileUploadInformation = (OneDriveFileUploadInformation)fileUploadInformation;
        // The credentials come from the storage on the upload information and serve the drive
        // lookups and the upload alike.
        var credentials = fileUploadInformation.Storage.StorageCredentials;
        string? tempFile = null;
        FileStream? tempStream = null;

        try
        {
            // A move names only the user; the file then goes to that user's own drive.
            var driveId = oneDriveFileUploadInformation.DriveId;
            // For example, with DriveId empty and UserId u1, the user's drives are fetched and the
            // first one's Id is used. If there is no drive, FileUploadException is thrown before
            // any data is read.
            if (driveId.IsNullOrWhiteSpace())
            {
                var drives = await _driveRequestsFactory.GetUserDrives(oneDriveFileUploadInformation.UserId, credentials)
                    .Execute(cancellationToken).ConfigureAwait(false);
                // FirstOrDefault takes whichever drive Graph listed first. A null Id on that drive
                // also counts as no drive.
                driveId = drives.FirstOrDefault()?.Id ??
                          throw new FileUploadException($"User {oneDriveFileUploadInformation.UserId} has no drive to upload to");
            }

            // The upload is retried from the stream's start, so a forward-only stream is first
            // copied to a temporary file.
            var uploadStream = fileUploadInformation.UploadStream;
            if (!uploadStream.CanSeek)
            {
                // The temporary file is created before it is opened with FileMode.Open, which
                // requires the file to exist.
                tempFile = _fileApi.CreateTempFile();
                tempStream = _fileApi.CreateFileStream(tempFile, FileMode.Open, FileAccess.ReadWrite);
                await uploadStream.CopyToAsync(tempStream, cancellationToken).ConfigureAwait(false);
                // ResetPosition runs after the copy has left the position at the end, so the
                // upload does not start at end of stream.
                tempStream.ResetPosition();
                uploadStream = tempStream;
            }

            // A null item from Graph becomes a FileUploadException inside the try. It is not one
            // of the caught types, so it passes the catch unwrapped, and the finally block still
            // cleans up.
            var driveItem = await _oneDriveFileOperationsRequestsFactory.UploadFile(driveId, oneDriveFileUploadInformation.ParentFolderId,
                                    oneDriveFileUploadInformation.FileName, uploadStream, credentials)
                                .Execute(cancellationToken).ConfigureAwait(false)
                            ?? throw new FileUploadException($"Graph returned no item for the upload of {oneDriveFileUploadInformation.GetLogInfo()}");

            // A second request reads the drive's owner to fill in the owner fields of the result.
            // A null drive or owner leaves the identity null.
            var drive = await _driveRequestsFactory.GetDriveOwner(driveId, credentials).Execute(cancellationToken).ConfigureAwait(false);
            var owner = drive?.Owner;
            var group = (owner as SharePointIdentitySet)?.Group;
            // The owner identity is chosen in the order user, group, application, device. A group
            // exists only when the owner is a SharePointIdentitySet.
            var ownerIdentity = owner?.User ?? group ?? owner?.Application ?? owner?.Device;

            // OwnerType is Group for a group owner, Site for an owner with no user and no group,
            // and User for a user owner or a missing owner. UserId falls back to the requested
            // user when no identity is found.
            return new UploadFileResult
            {
                Etag = driveItem.TrimmedETag(),
                Path = driveItem.GetFullPath(),
                LastModifiedTime = driveItem.LastModifiedDateTime?.UtcDateTime ?? DateTimeHelper.MinValueUtc,
                FileOwner = new FileOwner
                {
                    UserId = ownerIdentity?.Id ?? oneDriveFileUploadInformation.UserId,
                    FullName = ownerIdentity?.DisplayName
                },
                FileSource = new OneDriveFileSource
                {
                    DriveId = driveId,
                    DriveItemId = driveItem.Id,
                    ParentFolderId = driveItem.ParentReference?.Id,
                    OwnerType = group is not null ? DriveOwnerType.Group
                        : owner is not null && owner.User is null ? DriveOwnerType.Site : DriveOwnerType.User
                }
            };
        }
        catch (Exception e) when (e is MicrosoftGraphStorageException or IOException)
        {
            // Both Graph failures and IOException, for example while copying to the temporary
            // file, are logged at LogLevel.High and wrapped in FileUploadException.
            var errorMessage = $"UploadFileHook: Error encountered when uploading {oneDriveFileUploadInformation.GetLogInfo()}";
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e, LogLevel.High);
            throw new FileUploadException(errorMessage, e);
        }
        finally
        {
            // Runs on success and on failure alike. The temporary stream is disposed before its
            // file is deleted, so the open handle is closed first.
            if (tempStream is not null)
                await tempStream.DisposeAsync().ConfigureAwait(false);
            // tempFile is set only on the copying path, so uploads from a seekable stream delete
            // nothing.
            if (!tempFile.IsNullOrWhiteSpace())
                _fileApi.SafeDelete(tempFile!);
        }
    }

    protected override async Task DeleteFileHook(FileDeleteInformation fileDeleteInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var fileSource = (OneDriveFileSource)fileDeleteInformation.FileSource;
        bool deleted;
        try
        {
            // Execute returns whether Graph deleted the item. A false result is handled after the
            // try, so it raises FileDeleteException with no inner exception and no log entry.
            deleted = await _oneDriveFileOperationsRequestsFactory
                .DeleteFile(fileSource.DriveId, fileSource.DriveItemId, fileDeleteInformation.StorageCredentials)
                .Execute(cancellationToken).ConfigureAwait(false);
        }
        catch (MicrosoftGraphStorageException e)
        {
            var errorMessage = $"DeleteFileHook: Failed to delete item {fileSource.DriveItemId} from drive {fileSource.DriveId}";
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e);
            throw new FileDeleteException(errorMessage, e);
        }

        if (!deleted)
            throw new FileDeleteException($"Unable to delete item {fileSource.DriveItemId} from drive {fileSource.DriveId}");
    }

    protected override async Task<RenameFileResult> RenameFileHook(FileRenameInformation fileRenameInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        const string storageTypeMessage = "OneDrive";
        var fileSource = (OneDriveFileSource)fileRenameInformation.FileSource;
        try
        {
            // A null item is thrown as a rename exception with no cause. It is not a
            // MicrosoftGraphStorageException, so the catch below neither logs nor wraps it again.
            var driveItem = await _oneDriveFileOperationsRequestsFactory
                                .RenameFile(fileSource.DriveId, fileSource.DriveItemId, fileRenameInformation.NewFileName,
                                    fileRenameInformation.StorageCredentials)
                                .Execute(cancellationToken).ConfigureAwait(false)
                            ?? throw GetFileRenameException(fileRenameInformation, storageTypeMessage, null);

            // The result reports the item as Graph returned it after the rename: its new ETag,
            // full path and UTC modified time, or MinValueUtc when no time is given.
            return new OneDriveRenameFileResult
            {
                Etag = driveItem.TrimmedETag(),
                Path = driveItem.GetFullPath(),
                LastModifiedTime = driveItem.LastModifiedDateTime?.UtcDateTime ?? DateTimeHelper.MinValueUtc
            };
        }
        catch (MicrosoftGraphStorageException e)
        {
            ServiceLogger.LogException(LoggerName.FileOperations,
                $"Failed to rename file {fileRenameInformation.OldFileName} to {fileRenameInformation.NewFileName}", e);
            throw GetFileRenameException(fileRenameInformation, storageTypeMessage, e);
        }
    }

    /// <summary>
    /// Graph keeps no metadata that the upload leaves behind, so there is nothing to copy.
    /// </summary>
    protected override Task CopyFileMetadataHook(CopyFileMetadataInformation copyFileMetadataInformation, CancellationToken cancellationToken)
    {
        // Still honours cancellation before returning a completed task.
        cancellationToken.ThrowIfCancellationRequested();

        return Task.CompletedTask;
    }
}
