using jalridex.mdcs.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

/// <summary>
/// Folder inside the Azure Files share; the share itself is named in AzureFilesCredentials.
/// </summary>
[DataContract]
public sealed class AzureFilesSource : StorageSource
{
    [DataMember] public string FolderLocation { get; set; }

    public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, FolderLocation);

    public override string GetStorageLocation() => FolderLocation;
}
