/*
 * Applies an edit to a storage's new-files (real-time) scan settings and syncs the matching
 * NewFiles scan record. The settings as they stood before the edit are captured at construction
 * and compared with the edited ones to decide which scan updates are needed. A missing config or
 * missing scan record is created on the spot, so the call works on storages that never had
 * real-time scanning. Disabling stops the scan; otherwise the start time and discovery state are
 * reset only when the edit actually changed the enabled flag or handling type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Applies a new-files (real-time) edit and keeps the storage's real-time scan in step: enabling
    /// restarts its clock, a handling change re-queues its discovery, disabling stops it.
    /// </summary>
    internal sealed class NewFilesScanConfigUpdater : INewFilesScanConfigUpdater
    {
        /// <summary>
        /// The pre-edit baseline; the enable and handling-type comparisons below read it, and it is
        /// what the method returns first.
        /// </summary>
        private readonly NewFilesScanConfig _initialNewFilesScanConfig;
        private readonly string _storageId;
        private readonly IScanProvider _scanProvider;
        private readonly IStopScanCommand _stopScanCommand;

        public NewFilesScanConfigUpdater(NewFilesScanConfig initialNewFilesScanConfig, string storageId, IScanProvider scanProvider, IStopScanCommand stopScanCommand)
        {
            _initialNewFilesScanConfig = initialNewFilesScanConfig ?? throw new ArgumentNullException(nameof(initialNewFilesScanConfig));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _stopScanCommand = stopScanCommand ?? throw new ArgumentNullException(nameof(stopScanCommand));
        }

        /// <summary>
        /// Returns the config as it was first and the edited config second.
        /// </summary>
        public async Task<(NewFilesScanConfig updatedNewFilesScanConfig, NewFilesScanConfig previousScanConfigValues)> UpdateNewFilesScanConfig(
            NewFilesScanConfigDto editNewFilesScanConfig, ScanConfig currentScanConfig, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // `??=` attaches the new config to currentScanConfig, so the caller's ScanConfig holds
            // the edited settings afterwards.
            var newFilesScanConfig = currentScanConfig.NewFilesScanConfig ??= new NewFilesScanConfig();
            if (editNewFilesScanConfig.IsEnabled.HasValue)
            {
                newFilesScanConfig.IsEnabled = editNewFilesScanConfig.IsEnabled.Value;
                if (newFilesScanConfig.IsEnabled)
                {
                    // StartDate is reset whenever IsEnabled true is sent, even if the config was
                    // already enabled.
                    newFilesScanConfig.StartDate = DateTime.UtcNow;
                }
            }

            if (editNewFilesScanConfig.HandlingType.HasValue)
            {
                // Casts the edit's numeric value straight to NewFilesHandlingType without a range
                // check.
                newFilesScanConfig.HandlingType = (NewFilesHandlingType)editNewFilesScanConfig.HandlingType.Value;
            }

            // Looking up or creating the scan happens on every call, so a scan record exists even
            // when the edit disables scanning.
            var scan = await _scanProvider.GetOneByScanTypeAndStorage(_storageId, ScanType.NewFiles, cancellationToken).ConfigureAwait(false);
            if (scan == null)
            {
                scan = Scan.CreateRealTimeScan(_storageId);
                await _scanProvider.Add(scan, cancellationToken).ConfigureAwait(false);
            }

            // A disabled config always stops the scan, whether or not it was already disabled
            // before.
            if (!newFilesScanConfig.IsEnabled)
            {
                await _stopScanCommand.Execute(scan.Id, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Only a disabled-to-enabled change restarts the scan's StartTime; re-enabling an
                // already enabled config leaves it.
                if (!_initialNewFilesScanConfig.IsEnabled)
                {
                    await _scanProvider.Update(scan.Id, ScanUpdateDefinitions.StartTime(DateTime.UtcNow), cancellationToken).ConfigureAwait(false);
                }

                // Changing the handling type, e.g. from one NewFilesHandlingType to another, sets
                // discovery back to NotStarted.
                if (_initialNewFilesScanConfig.HandlingType != newFilesScanConfig.HandlingType)
                {
                    await _scanProvider.Update(scan.Id, ScanUpdateDefinitions.DiscoveryState(DiscoveryState.NotStarted), cancellationToken).ConfigureAwait(false);
                }
            }

            return (_initialNewFilesScanConfig, newFilesScanConfig);
        }
    }
}
