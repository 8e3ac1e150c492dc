/*
 * SMB storage tagged with the Dell Isilon storage type description.
 */
namespace jalridex.mdcs.models;

public sealed class DellIsilonStorage : SmbStorage
{
    public override StorageType StorageType { get; set; } = new DellIsilonStorageType();
}
