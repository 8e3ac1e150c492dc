/*
 * Strategy contract that runs one discovery from the scan's storage, account, scan, discovery and
 * workflow messages and returns its finish information.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IDiscovery
{
    Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default);
}
