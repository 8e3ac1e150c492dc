/*
 * Fills the event-based case of RtpDiscoveryFactory but does no discovery. Every call throws
 * NotSupportedException, so a real-time scan set to event-based handling stops as soon as it
 * starts.
 */
namespace jalridex.mdss.discovery.smb.service;

internal sealed class EventBasedRtpDiscovery : IRtpDiscovery
{
    public Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException("Event based real-time discovery is not supported.");
    }
}
