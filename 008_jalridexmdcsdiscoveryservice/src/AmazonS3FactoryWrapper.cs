/*
 * Adapts the S3 discovery factory to the StorageHandler base. The base class picks the discovery
 * mode; each override here casts the generic Storage to AwsSdkStorage and forwards it to the
 * factory method for that mode.
 */
using jalridex.mdcs.amazon;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Picks the Amazon S3 discovery matching the requested mode.
/// </summary>
internal sealed class AmazonS3FactoryWrapper : StorageHandler
{
    private readonly IAwsSdkDiscoveryFactory _awsSdkDiscoveryFactory;

    public AmazonS3FactoryWrapper(IAwsSdkDiscoveryFactory awsSdkDiscoveryFactory)
    {
        _awsSdkDiscoveryFactory = awsSdkDiscoveryFactory ?? throw new ArgumentNullException(nameof(awsSdkDiscoveryFactory));
    }

    /// <summary>
    /// The cast throws InvalidCastException if a storage of another kind reaches this handler, and
    /// the same holds for the other two overrides and their file details.
    /// </summary>
    protected override IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default)
        => _awsSdkDiscoveryFactory.CreateAwsSdkRegularDiscovery((AwsSdkStorage)storage, cancellationToken);

    protected override IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default)
        => _awsSdkDiscoveryFactory.CreateAwsSdkRtpDiscovery((AwsSdkStorage)storage, cancellationToken);

    protected override IStorageDiscovery CreateProcessAFileDiscovery(Storage storage, FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default)
        => _awsSdkDiscoveryFactory.CreateAwsSdkProcessFileDiscovery((AwsSdkStorage)storage, (AmazonS3FileDiscoveryDetails)discoveryDetails, cancellationToken);
}
