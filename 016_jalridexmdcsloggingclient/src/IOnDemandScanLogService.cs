using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// OnDemandScan component log service interface.
/// </summary>
public interface IOnDemandScanLogService
{
    /// <summary>
    /// Log the action of on-demand scan.
    /// </summary>
    /// <param name="file">File information containing id and path.</param>
    /// <param name="user">User information of the action.</param>
    Task LogActionOnDemandScan(FileDto file, mdss.eventbus.common.UserInfo user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the action of on-demand filtered scan.
    /// </summary>
    /// <param name="scan">Filtered scan information.</param>
    /// <param name="user">User information of the action.</param>
    Task LogActionOnDemandFilteredScan(ScanDto scan, mdss.eventbus.common.UserInfo user, CancellationToken cancellationToken = default);
}
