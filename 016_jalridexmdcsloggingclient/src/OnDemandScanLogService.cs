/*
 * Records on-demand scans. OnDemandScanLog.CreateLog builds the entry from either a single FileDto
 * or a ScanDto for a filtered scan, together with the UserInfo, and the entry is awaited through
 * the inherited publish.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

public sealed class OnDemandScanLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IOnDemandScanLogService
{
    /// <inheritdoc />
    public async Task LogActionOnDemandScan(FileDto file, UserInfo user, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(OnDemandScanLog.CreateLog(file, user), cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogActionOnDemandFilteredScan(ScanDto scan, UserInfo user, CancellationToken cancellationToken = default)
    {
        // The argument type selects the CreateLog overload: ScanDto here, FileDto in the method
        // above.
        await PublishAddLogEvent(OnDemandScanLog.CreateLog(scan, user), cancellationToken);
    }
}
