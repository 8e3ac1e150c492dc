/*
 * Records audit entries for SMTP configuration changes by a user. Each entry is built by
 * SmtpLog.CreateLog from an action, the user and a level, and is then published through the
 * inherited PublishAddLogEvent.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client;

public sealed class SmtpLogService : LogService, ISmtpLogService
{
    public SmtpLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    { }

    public async Task LogUpdateSmtpConfigSuccess(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = SmtpLog.CreateLog(SmtpLogAction.Update, user, AuditLogLevel.Information);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogUpdateSmtpConfigFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Uses the same Update action as the success case; the Error level is all that marks the
        // failure.
        var log = SmtpLog.CreateLog(SmtpLogAction.Update, user, AuditLogLevel.Error);

        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <summary>
    /// Enable and Disable have only success variants, both logged at Information.
    /// </summary>
    public async Task LogEnableSmtpSuccess(UserDto user, CancellationToken cancellationToken = default)
    {

        var log = SmtpLog.CreateLog(SmtpLogAction.Enable, user, AuditLogLevel.Information);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogDisableSmtpSuccess(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = SmtpLog.CreateLog(SmtpLogAction.Disable, user, AuditLogLevel.Information);

        await PublishAddLogEvent(log, cancellationToken);
    }
}
