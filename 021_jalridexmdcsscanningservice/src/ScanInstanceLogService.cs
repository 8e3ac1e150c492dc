/*
 * Publishes an audit log entry for an action on a scan instance, including the handler response
 * and user, through the inherited event-bus log publishing.
 */
using System.Net.Http;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Service of <see cref="ScanInstance"/>
/// </summary>
internal sealed class ScanInstanceLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider,
    TimeProvider timeProvider) : LogService(eventBusFactory, eventBusTenantProvider), IScanInstanceLogService
{
    /// <inheritdoc/>
    public async Task LogAction(ScanInstance scanInstance, ScanInstanceLogAction logAction,
        HandlerResponse response, UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // The time comes from the injected TimeProvider, so the clock can be substituted, and
        // UtcDateTime gives a DateTime of kind Utc.
        await PublishAddLogEvent(ScanInstanceLog.CreateLog(scanInstance, logAction, response, userInfo, timeProvider.GetUtcNow().UtcDateTime), cancellationToken);
    }
}
