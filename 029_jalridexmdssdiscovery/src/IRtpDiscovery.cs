/*
 * Real-time discovery contract with the same parameters as IDiscovery, started through
 * StartRealTimeDiscovery and returning the same finish information type.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IRtpDiscovery
{
    Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default);
}
