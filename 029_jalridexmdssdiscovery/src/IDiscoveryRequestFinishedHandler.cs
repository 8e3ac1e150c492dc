/*
 * Handles a finished discovery request, given the scan, the finish information and the message
 * priority.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IDiscoveryRequestFinishedHandler
{
    Task HandleDiscoveryRequestFinished(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, MessagePriority messagePriority, CancellationToken cancellationToken = default);
}
