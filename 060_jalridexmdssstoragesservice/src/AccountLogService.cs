/*
 * Records account additions, updates and removals as audit log entries: each method builds an
 * AccountLog from the account, the acting user, a fixed action and Info level, then awaits the
 * inherited PublishAddLogEvent with the caller's token.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logs")]
public sealed class AccountLogService : mdcs.logging.client.LogService, IAccountLogService
{
    /// <summary>
    /// Both dependencies pass straight to the base class; nothing is stored here.
    /// </summary>
    public AccountLogService(IEventBusFactory eventBusFactory,IEventBusTenantProvider eventBusTenantProvider) : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    public async Task LogAddAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default)
    {
         await PublishAddLogEvent(AccountLog.CreateLog(account, AccountLogAction.Add,user, AuditLogLevel.Info), cancellationToken);
    }

    public async Task LogUpdateAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default)
    {
        await PublishAddLogEvent( AccountLog.CreateLog(account, AccountLogAction.Update, user, AuditLogLevel.Info), cancellationToken);
    }

    public async Task LogRemoveAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default)
    {
        // Removal maps to the Delete action and is still logged at Info level.
        await PublishAddLogEvent( AccountLog.CreateLog(account, AccountLogAction.Delete,user, AuditLogLevel.Info), cancellationToken);
    }
}
