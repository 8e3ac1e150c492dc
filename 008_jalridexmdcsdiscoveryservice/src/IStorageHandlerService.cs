/*
 * Starts discovery from its data, with optional single-file details and webhook metadata.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IStorageHandlerService
{
    Task StartDiscovery(DiscoveryData discoveryData, FileDiscoveryDetails? singleFileDetails = null,
        WebHookMetadata? storageHandlerServiceMetadata = null, CancellationToken cancellationToken = default);
}
