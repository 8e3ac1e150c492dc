/*
 * Declares asynchronous file actions against a storage: reading a stream, uploading, deleting,
 * renaming, and copying metadata between storages. Every method accepts an optional cancellation
 * token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.@file.operations
{
    public interface IFileOperationsService
    {       
        /// <summary>
        /// File here means the model type through the alias, which avoids the clash with
        /// System.IO.File.
        /// </summary>
        Task<Stream> GetStream(Storage storage, File file, CancellationToken cancellationToken = default);       
        /// <summary>
        /// Unlike the other calls, upload takes a prebuilt request rather than a storage and a
        /// file.
        /// </summary>
        Task<UploadFileResult> UploadFile(FileUploadInformation fileUploadInformation, CancellationToken cancellationToken = default);     
        Task DeleteFile(Storage storage, File file, CancellationToken cancellationToken = default);     
        Task<RenameFileResult> RenameFile(Storage storage, FileBase fileBase, string newFileName, CancellationToken cancellationToken = default);   
        Task CopyFileMetadata(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile,FileOwner destinationFileOwner, FileSource destinationFileSource, CancellationToken cancellationToken = default);
    }
}
