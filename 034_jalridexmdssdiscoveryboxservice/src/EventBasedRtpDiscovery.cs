/*
 * Offers the real-time discovery entry point with the same parameters as the polling variant, but
 * calling it raises NotImplementedException instead of returning a result.
 */
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.box.service;

internal sealed class EventBasedRtpDiscovery : IRtpDiscovery
{
    public Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException();
    }
}
