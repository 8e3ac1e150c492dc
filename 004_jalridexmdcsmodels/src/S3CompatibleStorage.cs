/*
 * S3-compatible storage; its same-storage check returns false for every argument, itself included.
 */
namespace jalridex.mdcs.models;

public sealed class S3CompatibleStorage : AwsSdkStorage
{
    public override StorageType StorageType { get; set; } = new S3CompatibleStorageType();

    public override bool IsSameStorage(Storage storage) => false;
}
