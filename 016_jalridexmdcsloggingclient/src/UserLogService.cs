using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client;

public sealed class UserLogService : LogService, IUserLogService
{
    public UserLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogResetUserPassword(UserDto currentUser, CancellationToken cancellationToken = default)
    {
        // The entry is recorded against the user resetting their own password, always at
        // Information level.
        var log = UserLog.CreateLog(UserLogAction.ResetMyPassword, currentUser, AuditLogLevel.Information);
        await PublishAddLogEvent(log, cancellationToken);
    }
}
