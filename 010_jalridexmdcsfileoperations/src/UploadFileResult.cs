/*
 * Upload outcome whose etag, path, owner and source are publicly readable while the modification
 * time is internal, plus an extension that maps it to a FileIdentity.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class UploadFileResult
{
    public string Etag { get; internal init; }
    public string Path { get; internal init; }
    internal DateTime LastModifiedTime { get; init; }

    public FileOwner FileOwner { get; internal init; }
    public FileSource FileSource { get; internal init; }
}

public static class UploadFileResultExtensions
{
    /// <summary>
    /// Same mapping as for rename results: Path goes to FilePath and Etag to StorageFileHash. The
    /// owner and source are not carried over, and a null result throws NullReferenceException.
    /// </summary>
    public static FileIdentity CreateFileIdentity(this UploadFileResult uploadFileResult, string storageId, bool isFromRealTime)
    {
        var fileIdentity = new FileIdentity
        {
            FilePath = uploadFileResult.Path,
            StorageFileHash = uploadFileResult.Etag,
            LastModifiedTime = uploadFileResult.LastModifiedTime,
            IsFromRealTime = isFromRealTime,
            StorageId = storageId
        };

        return fileIdentity;
    }
}
