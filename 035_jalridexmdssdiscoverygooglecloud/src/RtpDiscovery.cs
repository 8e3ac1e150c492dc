/*
 * Real-time discovery strategy that picks an implementation by the scan's real-time handling type,
 * forwards every argument to it unchanged and returns that implementation's result.
 */
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class RtpDiscovery : IDiscovery
{
	private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

	public RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory)
	{
		_rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
	}

	public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
		DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// The factory is consulted on every call; this class keeps no implementation between
		// calls.
		return await _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig.HandlingType)
			.StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken).ConfigureAwait(false);
	}
}
