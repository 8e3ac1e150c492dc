/*
 * Records logins and logouts for a user at Info level, then awaits the inherited
 * PublishAddLogEvent with the cancellation token.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

public sealed class AuthenticationLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IAuthenticationLogService
{
    /// <inheritdoc />
    public async Task LogLoginEvent(UserDto user, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(LoginLog.CreateLog(user, AuditLogLevel.Info), cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogLogoutEvent(UserDto user, CancellationToken cancellationToken = default)
    {
        // Logout is built by LogoutLog, not LoginLog, so the two events are separate entry types
        // rather than one type with a flag.
        await PublishAddLogEvent(LogoutLog.CreateLog(user, AuditLogLevel.Info), cancellationToken);
    }
}
