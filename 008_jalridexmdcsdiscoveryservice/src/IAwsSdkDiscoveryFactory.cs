/*
 * Creates the three S3 discovery modes for a storage. AmazonS3FactoryWrapper calls these after
 * casting the storage and file details to their S3 types.
 */
using jalridex.mdcs.amazon;

namespace jalridex.mdcs.discovery.service;

public interface IAwsSdkDiscoveryFactory
{
    IStorageDiscovery CreateAwsSdkRegularDiscovery(AwsSdkStorage awsSdkStorage, CancellationToken cancellationToken = default);
    IStorageDiscovery CreateAwsSdkRtpDiscovery(AwsSdkStorage awsSdkStorage, CancellationToken cancellationToken = default);
    IStorageDiscovery CreateAwsSdkProcessFileDiscovery(AwsSdkStorage awsSdkStorage, AmazonS3FileDiscoveryDetails amazonS3Details, CancellationToken cancellationToken = default);
}
