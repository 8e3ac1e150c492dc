/*
 * Records changes to an external logger by building an ExternalLoggerLog from its details, its
 * enabled flag, the user, the action and the result, then awaiting the inherited publish.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

public sealed class ExternalLoggersLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IExternalLoggersLogService
{
    /// <inheritdoc />
    public async Task LogExternalLoggerAdded(string externalLoggerDetails, bool isEnabled, UserDto user, ExternalLoggerLogAction logAction,
        ModifyExternalLoggerLogResult result, CancellationToken cancellationToken = default)
    {
        // The token is checked before the entry is built, so a cancelled call throws
        // OperationCanceledException and logs nothing.
        cancellationToken.ThrowIfCancellationRequested();

        await PublishAddLogEvent(ExternalLoggerLog.CreateLog(externalLoggerDetails, isEnabled, user, logAction, result), cancellationToken);
    }
}
