/*
 * Carries out the SMB side of the base service's download, upload, delete, rename and
 * metadata-copy hooks. Each hook checks cancellation, casts the generic request to the SMB type
 * made by SmbFileInformationBuilder, asks the factory for a client bound to the storage and makes
 * one call on it. SmbException, and for uploads IOException, is logged and rethrown wrapped in the
 * matching operation exception; other exceptions pass through unchanged. Upload and rename copy
 * the hash, path and modification time of the file the client returns into their results.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// SMB share file handler; paths are relative to the share root. SMB failures leave it as the
/// matching file operation exception with the cause attached.
/// </summary>
internal sealed class SmbFileOperationsService : FileOperationsService
{
    /// <summary>
    /// Source of a new client on every call; the service holds no client between operations.
    /// </summary>
    private readonly ISmbClientFactory _smbClientFactory;

    internal SmbFileOperationsService(ISmbClientFactory smbClientFactory, IFileInformationBuilderFactory storageFileOperationsFactory)
        : base(storageFileOperationsFactory)
    {
        _smbClientFactory = smbClientFactory ?? throw new ArgumentNullException(nameof(smbClientFactory));
    }

    protected override async Task<Stream> GetStreamHook(FileDownloadInformation fileDownloadInformation, CancellationToken cancellationToken)
    {
        // Checked before any client is created, so a cancelled call does no SMB work.
        cancellationToken.ThrowIfCancellationRequested();

        // The cast sits outside the try, so a request of another type fails with
        // InvalidCastException, not FileDownloadException.
        var smbFileDownloadInformation = (SmbFileDownloadInformation)fileDownloadInformation;
        try
        {
            return await _smbClientFactory.CreateSmbFileClient(smbFileDownloadInformation.SmbStorage)
                .GetStream(smbFileDownloadInformation.FilePath, cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e)
        {
            var errorMessage = $"GetStreamHook: Error encountered when retrieving file {smbFileDownloadInformation.FilePath} from the SMB share";
            // Logged without a level argument, while the upload hook passes LogLevel.High.
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e);
            throw new FileDownloadException(errorMessage, e);
        }
    }

    protected override async Task<UploadFileResult> UploadFileHook(FileUploadInformation fileUploadInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var smbFileUploadInformation = (SmbFileUploadInformation)fileUploadInformation;
        try
        {
            // The storage comes from the base request field, cast to SmbStorage here, while the
            // other hooks read a typed SmbStorage field.
            var smbFile = await _smbClientFactory.CreateSmbFileClient((SmbStorage)fileUploadInformation.Storage)
                .UploadFile(smbFileUploadInformation.FilePath, fileUploadInformation.UploadStream, cancellationToken).ConfigureAwait(false);

            // The returned file's hash serves as the Etag; owner and source are always the fixed
            // SMB values.
            return new UploadFileResult
            {
                Etag = smbFile.Hash,
                Path = smbFile.Path,
                LastModifiedTime = smbFile.LastModifiedDate,
                FileOwner = FileOwner.SmbFileOwner(),
                FileSource = new SmbFileSource()
            };
        }
        catch (Exception e) when (e is SmbException or IOException)
        {
            // IOException is caught here as well, so in this hook it too ends as
            // FileUploadException.
            var errorMessage = $"UploadFileHook: Error encountered when writing file {smbFileUploadInformation.FilePath} to the SMB share";
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e, LogLevel.High);
            throw new FileUploadException(errorMessage, e);
        }
    }

    protected override async Task DeleteFileHook(FileDeleteInformation fileDeleteInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var smbFileDeleteInformation = (SmbFileDeleteInformation)fileDeleteInformation;
        try
        {
            await _smbClientFactory.CreateSmbFileClient(smbFileDeleteInformation.SmbStorage)
                .DeleteFile(smbFileDeleteInformation.FilePath, cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e)
        {
            var errorMessage = $"DeleteFileHook: Failed to delete file {smbFileDeleteInformation.FilePath} from the SMB share";
            ServiceLogger.LogException(LoggerName.FileOperations, errorMessage, e);
            throw new FileDeleteException(errorMessage, e);
        }
    }

    /// <summary>
    /// OldFileName carries the file's path on the share; the new name stays in the same folder.
    /// </summary>
    protected override async Task<RenameFileResult> RenameFileHook(FileRenameInformation fileRenameInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var smbFileRenameInformation = (SmbFileRenameInformation)fileRenameInformation;
        try
        {
            // Reads both names from the base request; only the storage comes from the SMB cast.
            var smbFile = await _smbClientFactory.CreateSmbFileClient(smbFileRenameInformation.SmbStorage)
                .RenameFile(fileRenameInformation.OldFileName, fileRenameInformation.NewFileName, cancellationToken).ConfigureAwait(false);

            // Path is whatever path the client reports for the renamed file.
            return new SmbRenameFileResult
            {
                Etag = smbFile.Hash,
                Path = smbFile.Path,
                LastModifiedTime = smbFile.LastModifiedDate
            };
        }
        catch (SmbException e)
        {
            ServiceLogger.LogException(LoggerName.FileOperations,
                $"Failed to rename file {fileRenameInformation.OldFileName} to {fileRenameInformation.NewFileName}", e);
            // The wrapping exception is built by GetFileRenameException, given the request, "SMB"
            // and the cause.
            throw GetFileRenameException(fileRenameInformation, "SMB", e);
        }
    }

    /// <summary>
    /// SMB files carry no metadata beyond what the upload writes.
    /// </summary>
    protected override Task CopyFileMetadataHook(CopyFileMetadataInformation copyFileMetadataInformation, CancellationToken cancellationToken)
    {
        // Cancellation is still honoured although nothing is copied; otherwise the task completes
        // at once.
        cancellationToken.ThrowIfCancellationRequested();

        return Task.CompletedTask;
    }
}
