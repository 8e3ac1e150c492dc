/*
 * Provides discovery entry points for a storage and scan: a full pass, a single file, one
 * webhook-reported file, and switching on event-based discovery.
 */
namespace jalridex.mdcs.discovery.service;

public interface IStorageDiscovery
{
    Task DiscoverFiles(Storage storage, Scan scan, CancellationToken cancellationToken = default);
    Task DiscoverSingleFile(Storage storage, Scan scan, CancellationToken cancellationToken = default);
    Task DiscoverEventBasedFile(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken = default);
    Task EnableEventBasedDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default);
}
