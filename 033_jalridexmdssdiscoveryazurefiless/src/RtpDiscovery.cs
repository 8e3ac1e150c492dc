using jalridex.mdss.discovery;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Class representing the handler used to handle real time protection discovery requests.
    /// </summary>
    internal sealed class RtpDiscovery : IDiscovery
    {
        private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="rtpDiscoveryFactory">A <see cref="IRtpDiscoveryFactory"/> instance.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public RtpDiscovery(IRtpDiscoveryFactory rtpDiscoveryFactory)
        {
            // The factory is required because every call to StartDiscovery goes through it.
            _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
        }

        /// <summary>
        /// Method used to start a discovery request.
        /// </summary>
        /// <param name="storageMessage">A  <see cref="StorageMessage"/> instance representing the storage information for which to perform the discovery operation.</param>
        /// <param name="scanMessage">A <see cref="ScanMessage"/> instance representing the scan information for which to perform the discovery operation.</param>
        /// <param name="discoveryInformation">A <see cref="DiscoveryInformation"/> instance representing the object for which to perform the discovery operation.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> that returns information about the finished discovery request.</returns>
        public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
        {
            // Checking cancellation before asking the factory means a cancelled request never
            // creates a strategy.
            cancellationToken.ThrowIfCancellationRequested();

            // The handling type from the real-time scan config picks the concrete strategy, so
            // ScanConfig and RealTimeScanConfig must both be present or this throws before any
            // discovery starts.
            return await _rtpDiscoveryFactory.CreateRtpDiscovery(scanMessage.ScanConfig.RealTimeScanConfig.HandlingType)
                .StartRealTimeDiscovery(storageMessage, accountMessage, scanMessage, discoveryInformation, workflowMessage, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
