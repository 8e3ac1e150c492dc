/*
 * Names a bucket and folder. Paths shown to users lose the folder part via
 * PathHelper.RemoveSubPath, and GetStorageLocation reports the folder.
 */
using jalridex.mdcs.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class GoogleCloudSource : StorageSource
{
    [DataMember] public string BucketName { get; set; }

    [DataMember] public string FolderLocation { get; set; }

    public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, FolderLocation);

    public override string GetStorageLocation() => FolderLocation;
}
