/*
 * Applies a partial edit to a scan config's real-time settings, then updates the storage's
 * NewFiles scan to match. That scan is created if it does not exist. The instance holds the
 * settings as they were before the edit, and compares against them to decide whether to reset the
 * start time or restart discovery. Disabling stops the scan instead. Both the pre-edit and the
 * edited settings are returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class RealTimeScanConfigUpdater : IRealTimeScanConfigUpdater
    {
        private readonly RealTimeScanConfig _initialRealTimeScanConfig;
        private readonly string _storageId;

        private readonly IScanProvider _scanProvider;
        private readonly IStopScanCommand _stopScanCommand;

        public RealTimeScanConfigUpdater(RealTimeScanConfig initialRealTimeScanConfig, string storageId, IScanProvider scanProvider, IStopScanCommand stopScanCommand)
        {
            _initialRealTimeScanConfig = initialRealTimeScanConfig ?? throw new ArgumentNullException(nameof(initialRealTimeScanConfig));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _stopScanCommand = stopScanCommand ?? throw new ArgumentNullException(nameof(stopScanCommand));
        }

        public async Task<(RealTimeScanConfig InitialRealTimeScanConfig, RealTimeScanConfig UpdatedRealTimeScanConfig)>
            UpdateRealTimeScanConfig(RealTimeScanConfigDto editRealTimeScanConfig, ScanConfig currentScanConfig, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The edit mutates currentScanConfig.RealTimeScanConfig in place. The comparisons
            // below work only if _initialRealTimeScanConfig is a separate object holding the
            // pre-edit values.
            var realTimeScanConfig = UpdateRealTimeScanConfig(currentScanConfig.RealTimeScanConfig, editRealTimeScanConfig);
            currentScanConfig.RealTimeScanConfig = realTimeScanConfig;

            var realTimeScan = await GetScanOrCreateScan(cancellationToken).ConfigureAwait(false);
            if (realTimeScanConfig.IsEnabled)
            {
                // The scan's start time is reset only on a transition from disabled to enabled.
                if (!_initialRealTimeScanConfig.IsEnabled)
                {
                    await _scanProvider.Update(realTimeScan.Id, ScanUpdateDefinitions.StartTime(DateTime.UtcNow), cancellationToken).ConfigureAwait(false);
                }

                // A change of handling type puts discovery back to NotStarted so it runs again
                // under the new type.
                if (_initialRealTimeScanConfig.HandlingType != currentScanConfig.RealTimeScanConfig.HandlingType)
                {
                    await RestartScanDiscovery(realTimeScan, cancellationToken).ConfigureAwait(false);
                }
                // Every save with real-time enabled assigns a new execution id, even when nothing
                // else changed.
                await _scanProvider.Update(realTimeScan.Id, ScanUpdateDefinitions.ExecutionId(Guid.NewGuid().ToString()), cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Stopping the realtime scan will pause its discovery
                await _stopScanCommand.Execute(realTimeScan.Id, cancellationToken).ConfigureAwait(false);
            }

            return (_initialRealTimeScanConfig, realTimeScanConfig);
        }

        private async Task RestartScanDiscovery(Scan realTimeScan, CancellationToken cancellationToken)
        {
            await _scanProvider
                .Update(realTimeScan.Id, ScanUpdateDefinitions.DiscoveryState(DiscoveryState.NotStarted), cancellationToken)
                .ConfigureAwait(false);
        }

        private static RealTimeScanConfig UpdateRealTimeScanConfig(RealTimeScanConfig realTimeScanConfig, RealTimeScanConfigDto realTimeScanConfigParams)
        {
            // Null fields in the DTO leave the matching settings untouched. Sending IsEnabled =
            // true sets StartDate to now even if the setting was already enabled.
            if (realTimeScanConfigParams.IsEnabled.HasValue)
            {
                realTimeScanConfig.IsEnabled = realTimeScanConfigParams.IsEnabled.Value;
                if (realTimeScanConfig.IsEnabled)
                {
                    realTimeScanConfig.StartDate = DateTime.UtcNow;
                }
            }

            if (realTimeScanConfigParams.HandlingType.HasValue)
            {
                realTimeScanConfig.HandlingType = (RealTimeHandlingType)realTimeScanConfigParams.HandlingType.Value;
            }

            return realTimeScanConfig;
        }

        /// <summary>
        /// Returns the storage's existing NewFiles scan, or adds a new real-time scan, so the
        /// caller always has a scan id to update or stop.
        /// </summary>
        private async Task<Scan> GetScanOrCreateScan(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var realTimeScan = await _scanProvider
                .GetOneByScanTypeAndStorage(_storageId, ScanType.NewFiles, cancellationToken).ConfigureAwait(false);
            if (realTimeScan != null)
            {
                return realTimeScan;
            }

            // Create the scan
            var scan = Scan.CreateRealTimeScan(_storageId);
            await _scanProvider.Add(scan, cancellationToken).ConfigureAwait(false);
            return scan;
        }
    }
}
