/*
 * SMB storage tagged with the Azure Files storage type description.
 */
namespace jalridex.mdcs.models;

public sealed class AzureFilesStorage : SmbStorage
{
    public override StorageType StorageType { get; set; } = new AzureFilesStorageType();
}
