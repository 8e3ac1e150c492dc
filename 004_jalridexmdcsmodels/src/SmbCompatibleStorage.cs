/*
 * SMB storage tagged with the generic SMB-compatible storage type description.
 */
namespace jalridex.mdcs.models;

public sealed class SmbCompatibleStorage : SmbStorage
{
    public override StorageType StorageType { get; set; } = new SmbCompatibleStorageType();
}
