/*
 * Azure Blob storage source whose container name serves as the storage location and as the part
 * removed from display paths.
 */
using jalridex.mdcs.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class AzureBlobSource : StorageSource
{
    [DataMember] public string Container { get; set; }

    public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, Container);

    public override string GetStorageLocation() => Container;
}
