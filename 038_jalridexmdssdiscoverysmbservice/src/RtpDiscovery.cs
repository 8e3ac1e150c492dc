/*
 * Adapts IDiscovery to real-time discovery. Each call asks the real-time factory for the
 * implementation matching the scan's real-time handling type and forwards every argument to it
 * unchanged.
 */
namespace jalridex.mdss.discovery.smb.service;

internal sealed class RtpDiscovery : IDiscovery
{
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

    public RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory)
    {
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
    }

    /// <summary>
    /// The handling type is read from scanMessage.ScanConfig.RealTimeScanConfig, so a null
    /// config there throws NullReferenceException before discovery starts.
    /// </summary>
    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
        StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A new IRtpDiscovery is built per call. Polling reaches PollingRtpDiscovery, while
        // EventBased throws NotSupportedException.
        return await _rtpDiscoveryFactory
            .CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig!.HandlingType).StartRealTimeDiscovery(
                storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
    }
}
