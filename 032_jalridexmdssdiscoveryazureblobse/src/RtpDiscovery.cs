/*
 * Runs real-time scans by asking the factory for an IRtpDiscovery that matches the scan's handling
 * type and returning its result unchanged.
 */
using Serilog;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.azureblob.service;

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

        // RealTimeScanConfig is required here; if it is null, a NullReferenceException reaches the
        // caller's general error handling.
        var rtpDiscovery = _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig!.HandlingType);

        return await rtpDiscovery.StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
    }
}
