/*
 * Serves as the template for per-storage file operations. Each public method asks the builder
 * factory for the builder that matches the storage's StorageType. That builder turns the storage
 * and file into an information object for the operation, which is then passed to an abstract hook
 * that a subclass implements. The factory is asked again on every call. Upload differs: the caller
 * supplies FileUploadInformation already built, and it goes straight to the hook.
 */
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// Turns each operation into the storage's own information through the builder for the storage's
/// type, then hands it to the storage-specific hook.
/// </summary>
public abstract class FileOperationsService : IFileOperationsService
{
    private readonly IFileInformationBuilderFactory _fileInformationBuilderFactory;

    protected FileOperationsService(IFileInformationBuilderFactory fileInformationBuilderFactory)
    {
        _fileInformationBuilderFactory = fileInformationBuilderFactory ?? throw new ArgumentNullException(nameof(fileInformationBuilderFactory));
    }

    /// <summary>
    /// The download information is built here, so the hook receives the subtype that the storage's
    /// builder produced and can cast it.
    /// </summary>
    public Task<Stream> GetStream(Storage storage, File file, CancellationToken cancellationToken = default) =>
        GetStreamHook(Builder(storage).CreateDownloadFileInformation(storage, file), cancellationToken);

    public Task<UploadFileResult> UploadFile(FileUploadInformation fileUploadInformation, CancellationToken cancellationToken = default) =>
        UploadFileHook(fileUploadInformation, cancellationToken);

    public Task DeleteFile(Storage storage, File file, CancellationToken cancellationToken = default) =>
        DeleteFileHook(Builder(storage).CreateDeleteFileInformation(storage, file), cancellationToken);

    public Task<RenameFileResult> RenameFile(Storage storage, FileBase fileBase, string newFileName, CancellationToken cancellationToken = default) =>
        RenameFileHook(Builder(storage).CreateRenameFileInformation(storage, fileBase, newFileName), cancellationToken);

    /// <summary>
    /// The builder is chosen by the source storage's type, even though the destination storage,
    /// owner and source are also put into the information.
    /// </summary>
    public Task CopyFileMetadata(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner,
        FileSource destinationFileSource, CancellationToken cancellationToken = default) =>
        CopyFileMetadataHook(Builder(sourceStorage).CreateCopyFileMetadataInformation(sourceStorage, destinationStorage, sourceFile,
            destinationFileOwner, destinationFileSource), cancellationToken);

    protected abstract Task<Stream> GetStreamHook(FileDownloadInformation fileDownloadInformation, CancellationToken cancellationToken);
    protected abstract Task<UploadFileResult> UploadFileHook(FileUploadInformation fileUploadInformation, CancellationToken cancellationToken);
    protected abstract Task DeleteFileHook(FileDeleteInformation fileDeleteInformation, CancellationToken cancellationToken);
    protected abstract Task<RenameFileResult> RenameFileHook(FileRenameInformation fileRenameInformation, CancellationToken cancellationToken);
    protected abstract Task CopyFileMetadataHook(CopyFileMetadataInformation copyFileMetadataInformation, CancellationToken cancellationToken);

    /// <summary>
    /// Shared by subclasses so that rename failures read alike. innerException is null when the
    /// storage returned no item instead of failing.
    /// </summary>
    protected static FileRenameException GetFileRenameException(FileRenameInformation fileRenameInformation, string storageTypeMessage,
        Exception? innerException) =>
        new($"Failed to rename {storageTypeMessage} file {fileRenameInformation.OldFileName} to {fileRenameInformation.NewFileName}",
            innerException);

    /// <summary>
    /// Looks up the builder by StorageType on each call. GetStream, DeleteFile, RenameFile and
    /// CopyFileMetadata all go through here.
    /// </summary>
    private IFileInformationBuilder Builder(Storage storage) =>
        _fileInformationBuilderFactory.CreateFileInformationBuilder(storage.StorageType);
}
