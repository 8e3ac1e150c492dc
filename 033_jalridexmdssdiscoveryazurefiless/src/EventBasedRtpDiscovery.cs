namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Azure Files sends no change notifications, so real-time scans of a share use polling only
    /// (the factory builds this class with nothing to read events from).
    /// </summary>
    internal sealed partial class EventBasedRtpDiscovery : IRtpDiscovery
    {
        public Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
            ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage,
            CancellationToken cancellationToken = default) =>
            throw new NotSupportedException("Event based real-time discovery is not supported for Azure Files storages.");
    }
}
