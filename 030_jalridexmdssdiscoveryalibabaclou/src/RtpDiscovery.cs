/*
 * Entry point for real-time discovery. It asks the factory for an implementation matching the
 * scan's real-time handling type, then forwards every argument unchanged and returns that
 * implementation's result.
 */
namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class RtpDiscovery : IDiscovery
{
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

    public RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory)
    {
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage,
                                                                           AccountMessage accountMessage,
                                                                           ScanMessage scanMessage,
                                                                           DiscoveryInformation discoveryInformation,
                                                                           WorkflowMessage workflowMessage,
                                                                           CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A new implementation is requested on every call, based solely on HandlingType; the
        // storage message and discovery information play no part in the choice.
        IRtpDiscovery discoveryRunning = _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig.HandlingType);
        return await discoveryRunning.StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
    }
}
