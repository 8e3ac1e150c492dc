/*
 * Publishes audit entries for user account actions through the inherited PublishAddLogEvent. One
 * method uses UserDto and AuditLogLevel.Information. The rest use types from the Models alias and
 * log every action at Models.AuditLogLevel.Info.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Threading;
using System.Threading.Tasks;
using Models = jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;

public sealed class UserLogService : LogService, IUserLogService
{
    public UserLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    /// <summary>
    /// Overloaded by the Models.User version below. This one awaits the publish, while the
    /// expression-bodied methods return its task directly.
    /// </summary>
    public async Task LogResetUserPassword(UserDto currentUser, CancellationToken cancellationToken = default)
    {
        var log = UserLog.CreateLog(UserLogAction.ResetPassword, currentUser, AuditLogLevel.Information);
        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <summary>
    /// Create, UpdateRole and Remove pass both user and currentUser to the factory. Register,
    /// Update and the Models ResetPassword pass only user.
    /// </summary>
    public Task LogCreateUser(Models.User user, Models.User currentUser, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.Create, user, currentUser, Models.AuditLogLevel.Info), cancellationToken);

    public Task LogRegisterUser(Models.User user, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.Register, user, Models.AuditLogLevel.Info), cancellationToken);

    public Task LogUpdateUserRole(Models.User user, Models.User currentUser, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.UpdateRole, user, currentUser, Models.AuditLogLevel.Info), cancellationToken);

    public Task LogUpdateUser(Models.User user, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.Update, user, Models.AuditLogLevel.Info), cancellationToken);

    public Task LogRemoveUser(Models.User user, Models.User currentUser, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.Remove, user, currentUser, Models.AuditLogLevel.Info), cancellationToken);

    /// <summary>
    /// Uses the same ResetPassword action as the UserDto overload, but the entry is built by
    /// Models.UserLog at Info level.
    /// </summary>
    public Task LogResetUserPassword(Models.User user, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.UserLog.CreateLog(Models.UserLogAction.ResetPassword, user, Models.AuditLogLevel.Info), cancellationToken);
}
