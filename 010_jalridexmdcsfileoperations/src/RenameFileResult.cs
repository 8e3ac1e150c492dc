/*
 * Abstract rename outcome with a publicly readable etag, path and modification time set through
 * internal init accessors, plus an extension that maps it to a FileIdentity.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public abstract class RenameFileResult
{
    public string Etag { get; internal init; }
    public string Path { get; internal init; }
    public DateTime LastModifiedTime { get; internal init; }
}

public static class RenameFileResultExtensions
{
    /// <summary>
    /// Path becomes FilePath and Etag becomes StorageFileHash, while the storage id and real-time
    /// flag come from the caller; a null result throws NullReferenceException.
    /// </summary>
    public static FileIdentity CreateFileIdentity(this RenameFileResult renameFileResult, string storageId, bool isFromRealTime)
    {
        var fileIdentity = new FileIdentity
        {
            FilePath = renameFileResult.Path,
            StorageFileHash = renameFileResult.Etag,
            LastModifiedTime = renameFileResult.LastModifiedTime,
            IsFromRealTime = isFromRealTime,
            StorageId = storageId
        };

        return fileIdentity;
    }
}
