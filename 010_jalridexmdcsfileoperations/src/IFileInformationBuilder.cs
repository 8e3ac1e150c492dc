/*
 * Declares builders that package a storage, a file and call-specific inputs into request objects
 * for upload, download, delete, rename and cross-storage metadata copy. The general upload needs a
 * MoveDestinationConfig, which CreateMoveDestinationConfig can produce from a
 * MoveRemediationStorageConfig beforehand.
 */
using System.IO;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations
{
    public interface IFileInformationBuilder
    {
        /// <summary>
        /// Unlike the general upload, this takes one storage, no initial source or move config, and
        /// returns synchronously.
        /// </summary>
        FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream);
        Task<FileUploadInformation> CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource, Stream uploadStream, MoveDestinationConfig moveDestinationConfig);
        FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase);
        FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase);
        FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName);
        MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig);
        /// <summary>
        /// Only this builder takes two storages.
        /// </summary>
        CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner, FileSource destinationFileSource);
    }
}
