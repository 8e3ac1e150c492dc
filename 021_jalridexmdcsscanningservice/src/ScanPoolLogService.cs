/*
 * Publishes an audit log entry for an action on a scan pool, including the handler response and
 * user, through the inherited event-bus log publishing.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Service of <see cref="ScanPool"/>
/// </summary>
internal sealed class ScanPoolLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider,
    TimeProvider timeProvider) : LogService(eventBusFactory, eventBusTenantProvider), IScanPoolLogService
{
    /// <inheritdoc/>
    public async Task LogAction(ScanPool scanPool, ScanPoolLogAction logAction,
        HandlerResponse response, UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // The time is read from the injected TimeProvider and converted to a UTC DateTime before
        // the entry is built.
        await PublishAddLogEvent(ScanPoolLog.CreateLog(scanPool, logAction, response, userInfo, timeProvider.GetUtcNow().UtcDateTime), cancellationToken);
    }
}
