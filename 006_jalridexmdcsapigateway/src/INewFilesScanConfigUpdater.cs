/*
 * Applies a new-files scan edit to the current ScanConfig. It returns a tuple of the updated
 * NewFilesScanConfig and the previous values, so callers can compare before and after.
 */
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal interface INewFilesScanConfigUpdater
    {
        Task<(NewFilesScanConfig updatedNewFilesScanConfig, NewFilesScanConfig previousScanConfigValues)> UpdateNewFilesScanConfig(
            NewFilesScanConfigDto editNewFilesScanConfig, ScanConfig currentScanConfig, CancellationToken cancellationToken = default);
    }
}
