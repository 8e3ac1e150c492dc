using System.Runtime.Serialization;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// A file on an SMB share. Path is relative to the share root, with '\' separators. Hash is not
/// the content's: it is made from path, size and last write time, so it changes when the file does.
/// </summary>
[DataContract]
public sealed class SmbFile
{
    [DataMember] public string Name { get; init; }
    [DataMember] public string Path { get; init; }
    [DataMember] public long Size { get; init; }
    [DataMember] public string Hash { get; init; }
    [DataMember] public DateTime CreatedDate { get; init; }
    [DataMember] public DateTime LastModifiedDate { get; init; }
    [DataMember] public DateTime LastAccessTime { get; init; }

    public string GetLogInfo() => $"(Path: {Path}; Size: {Size}; Hash: {Hash}; LastModified: {LastModifiedDate:O})";
}
