/*
 * Runs one SMB discovery approach for a scan, asynchronously.
 */
namespace jalridex.mdcs.discovery.service;

public interface ISmbDiscoveryStrategy
{
    Task Handle(Scan scan, CancellationToken cancellationToken = default);
}
