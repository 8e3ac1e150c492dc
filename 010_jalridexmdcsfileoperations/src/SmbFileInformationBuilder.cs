/*
 * Turns a file and its storage into the request objects the SMB operations take, casting each
 * generic Storage to T, so a storage of another class throws InvalidCastException. Download,
 * delete and rename address the file by its current share path, and a same-storage upload writes
 * back to that path. An upload from another storage lands under the destination's share path, by
 * file name alone.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// Builds SMB operation details for every SMB-style storage; T is the storage class of the vendor.
/// Files are addressed by their path on the share.
/// </summary>
internal sealed class SmbFileInformationBuilder<T> : IFileInformationBuilder where T : SmbStorage
{
    /// <summary>
    /// Targets the path the file was read from, not a new location.
    /// </summary>
    public FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream)
    {
        return new SmbFileUploadInformation
        {
            FilePath = fileBase.Path,
            Storage = (T)storage,
            UploadStream = stream
        };
    }

    /// <summary>
    /// The file goes into the destination's share path under its own name, e.g. share path
    /// "/share/moved" and "a.txt" give "/share/moved/a.txt".
    /// </summary>
    public Task<FileUploadInformation> CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource,
        Stream uploadStream, MoveDestinationConfig moveDestinationConfig)
    {
        // Trailing slashes and backslashes are stripped so the join adds exactly one separator:
        // "\\share\\in\\" becomes "\\share\\in", giving "\\share\\in/a.txt". A null or empty share
        // path leaves just the name, at the share root.
        var sharePath = ((T)destinationStorage).Source.SharePath?.TrimEnd('/', '\\');

        return Task.FromResult<FileUploadInformation>(new SmbFileUploadInformation
        {
            FilePath = string.IsNullOrEmpty(sharePath) ? fileBase.Name : $"{sharePath}/{fileBase.Name}",
            Storage = destinationStorage,
            UploadStream = uploadStream
        });
    }

    public FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase)
    {
        return new SmbFileDownloadInformation
        {
            SmbStorage = (T)storage,
            FilePath = fileBase.Path
        };
    }

    public FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase)
    {
        return new SmbFileDeleteInformation
        {
            FileSource = fileBase.FileSource,
            StorageCredentials = storage.StorageCredentials,
            SmbStorage = (T)storage,
            FilePath = fileBase.Path
        };
    }

    /// <summary>
    /// OldFileName gets the full share path, while NewFileName is passed through as given.
    /// </summary>
    public FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName)
    {
        return new SmbFileRenameInformation
        {
            FileSource = fileBase.FileSource,
            StorageCredentials = storage.StorageCredentials,
            SmbStorage = (T)storage,
            OldFileName = fileBase.Path,
            NewFileName = newFileName
        };
    }

    /// <summary>
    /// Only KeepFolderStructure is copied into the SMB config.
    /// </summary>
    public MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig)
    {
        return new SmbMoveDestinationConfig
        {
            KeepFolderStructure = moveRemediationStorageConfig.KeepFolderStructure
        };
    }

    public CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile,
        FileOwner destinationFileOwner, FileSource destinationFileSource)
    {
        // Returned empty; the SMB metadata hook ignores it and only checks cancellation.
        return new CopyFileMetadataInformation();
    }
}
