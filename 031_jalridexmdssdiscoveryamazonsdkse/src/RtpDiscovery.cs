/*
 * Entry point for real-time discovery: it asks the factory for the implementation that matches the
 * scan's handling type and forwards every argument to it.
 */
namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory) : IDiscovery
{
    /// <summary>
    /// A null factory fails at construction rather than on the first discovery.
    /// </summary>
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage,
        ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The implementation follows the scan's real-time handling type (polling or event based).
        var rtpDiscovery = _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig!.HandlingType);

        // The result and any exception come straight from the chosen implementation.
        return await rtpDiscovery.StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
    }
}
