/*
 * Records an API key action by building an ApiKeyLog from the key, the action, the user and the
 * result, then awaiting the inherited PublishAddLogEvent. The caller supplies the result, and no
 * level is set here.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

public sealed class ApiKeyLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IApiKeyLogService
{
    /// <inheritdoc />
    public async Task LogActionApiKey(ApiKeyDto apiKey, UserDto user, ApiKeyLogAction logAction, ApiKeyLogResult result, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(ApiKeyLog.CreateLog(apiKey, logAction, user, result), cancellationToken);
    }
}
