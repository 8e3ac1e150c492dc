/*
 * SMB share source: the share path is the storage location, and file paths are displayed
 * unchanged.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class SmbSource : StorageSource
{
    [DataMember]
    public string SharePath { get; set; }

    public override string GetFilePathForDisplay(string filePath) => filePath;

    public override string GetStorageLocation() => SharePath;
}
