namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Graph change notifications reach the central discovery (037's delta-changes path; this worker only reads the changes for it,
/// in DeltaChangesHandler), not this class, so a
/// real-time scan set to events has nothing to run here (the factory builds this class with nothing to read events from).
/// </summary>
internal sealed class EventBasedRtpDiscovery : IRtpDiscovery
{
    public Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("Event based real-time discovery of OneDrive storages is handled by the central discovery.");
}
