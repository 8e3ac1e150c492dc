/*
 * Sends a real-time scan to the IRtpDiscovery that the factory creates for the scan's real-time
 * handling type. All arguments pass through unchanged, and that discovery's result is returned.
 */
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.box.service;

internal sealed class RtpDiscovery : IDiscovery
{
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

    public RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory)
    {
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // RealTimeScanConfig is assumed present; a null config throws NullReferenceException
        // before the factory is called.
        return await _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig!
                .HandlingType)
            .StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken)
            .ConfigureAwait(false);
    }
}
