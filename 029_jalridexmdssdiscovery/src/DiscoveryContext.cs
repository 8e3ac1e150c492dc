/*
 * Bundles the storage, account, scan, discovery, workflow and request-event messages into one
 * object, which the NFS discovery contracts take instead of separate parameters; every property
 * must be set at construction.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public class DiscoveryContext
{
    public required StorageMessage StorageMessage { get; set; }
    
    public required AccountMessage AccountMessage { get; set; }
    
    public required ScanMessage ScanMessage { get; set; }
    
    public required DiscoveryInformation DiscoveryInformation { get; set; }
    
    public required WorkflowMessage WorkflowMessage { get; set; }
    
    public required RequestDiscoveryEvent RequestDiscoveryEvent { get; set; }
}
