/*
 * Runs discovery for a whole Box storage and returns the finished-request information.
 */
namespace jalridex.mdss.discovery.box.service;

internal interface IStorageDiscoveryHandler
{
    Task<DiscoveryRequestFinishedInformation> HandleStorageDiscoveryInformation(BoxStorageMessage storageMessage, CancellationToken cancellationToken = default);
}
