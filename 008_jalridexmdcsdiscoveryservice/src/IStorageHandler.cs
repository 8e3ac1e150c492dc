/*
 * Starts one storage's discovery in a given mode. Process-file mode needs file details, and
 * event-based real time takes optional webhook metadata.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IStorageHandler
{
    Task StartRegular(DiscoveryData discoveryData, CancellationToken cancellationToken = default);
    Task StartProcessFile(DiscoveryData discoveryData, FileDiscoveryDetails details, CancellationToken cancellationToken = default);
    Task StartRealTime(DiscoveryData discoveryData, CancellationToken cancellationToken = default);
    Task StartEventBasedRealTime(DiscoveryData discoveryData, WebHookMetadata? webHookMetadata = null, CancellationToken cancellationToken = default);
}
