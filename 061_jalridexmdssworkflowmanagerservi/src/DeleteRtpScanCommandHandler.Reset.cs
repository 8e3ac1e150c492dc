using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal partial class DeleteRtpScanCommandHandler
    {
        /// <summary>
        /// Keeps the real-time scan row but switches it off and returns it to its not-started state.
        /// </summary>
        private async Task ResetRtpState(Scan scan, DeleteHandling? rtpDeleteHandling, CancellationToken cancellationToken)
        {
            await _scanRepository.Update(scan.Id, calls => calls
                .SetProperty(s => s.RealTimeIsEnabled, false)
                .SetProperty(s => s.DiscoveryState, DiscoveryState.NotStarted)
                .SetProperty(s => s.ScanningState, ScanningState.NotStarted), cancellationToken);
        }
    }
}
