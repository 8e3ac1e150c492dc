/*
 * Defines an updater that applies a RealTimeScanConfigDto edit against the current ScanConfig and
 * returns both the initial and updated RealTimeScanConfig.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IRealTimeScanConfigUpdater
    {
        Task<(RealTimeScanConfig InitialRealTimeScanConfig, RealTimeScanConfig UpdatedRealTimeScanConfig)> UpdateRealTimeScanConfig(RealTimeScanConfigDto editRealTimeScanConfig, ScanConfig currentScanConfig, CancellationToken cancellationToken = default);
    }
}
