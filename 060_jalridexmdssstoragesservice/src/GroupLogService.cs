/*
 * Does for groups what the account logger does for accounts: each method wraps the group and the
 * acting user in a GroupLog with its action and Info level, then awaits the inherited
 * PublishAddLogEvent, forwarding the cancellation token.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logs")]
public sealed class GroupLogService : mdcs.logging.client.LogService, IGroupLogService
{
    /// <summary>
    /// The event bus factory and tenant provider are only forwarded to the base constructor.
    /// </summary>
    public GroupLogService(IEventBusFactory eventBusFactory,IEventBusTenantProvider eventBusTenantProvider) : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    public async Task LogAddGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(GroupLog.CreateLog(group, GroupLogAction.Add, user, AuditLogLevel.Info), cancellationToken);
    }

    public async Task LogUpdateGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent(GroupLog.CreateLog(group, GroupLogAction.Update, user, AuditLogLevel.Info), cancellationToken);
    }

    public async Task LogRemoveGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default)
    {
        // Remove is logged with GroupLogAction.Delete, and the level stays Info.
        await PublishAddLogEvent(GroupLog.CreateLog(group, GroupLogAction.Delete, user, AuditLogLevel.Info), cancellationToken);
    }
}
