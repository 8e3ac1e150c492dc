/*
 * Defines the audit notification raised when email notification settings change, and the MediatR
 * handler that records it. The handler obtains a notification auditor for the requesting user from
 * the auditor factory, then logs the updated email configuration through it.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class EmailConfigurationAuditNotification : AuditNotificationBase, INotification
{
    internal UpdateEmailNotificationsConfigDto UpdateEmailNotificationsConfig { get; init; }
}

internal sealed class EmailConfigurationAuditNotificationHandler : INotificationHandler<EmailConfigurationAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public EmailConfigurationAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(EmailConfigurationAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The auditor is created per notification for the requesting user; this factory call does
        // not receive the cancellation token.
        INotificationAuditor notificationAuditor = await _auditorFactory.CreateNotificationAuditor(notification.RequestUserId).ConfigureAwait(false);

        await notificationAuditor.LogEmailNotifications(notification.UpdateEmailNotificationsConfig, cancellationToken)
                                 .ConfigureAwait(false);
    }
}
