/*
 * Concrete Amazon S3 storage; it reports no storage as the same, not even itself.
 */
namespace jalridex.mdcs.models;

public sealed class AmazonS3Storage : AwsSdkStorage
{
    public override StorageType StorageType { get; set; } = new AmazonS3StorageType();

    public override bool IsSameStorage(Storage storage) => false;
}
