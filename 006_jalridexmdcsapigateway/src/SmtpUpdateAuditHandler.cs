/*
 * Records SMTP configuration updates in the audit log. The handler creates an SMTP auditor for the
 * requesting user and passes it the update command's response.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class SmtpUpdateAuditNotification : AuditNotificationBase, INotification
{
    internal UpdateSmtpConfigCommandResponse UpdateSmtpConfigCommandResponse { get; init; }
}

internal sealed class SmtpUpdateAuditNotificationHandler : INotificationHandler<SmtpUpdateAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public SmtpUpdateAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(SmtpUpdateAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Cancellation is checked once above; the auditor factory call does not take the token.
        ISmtpAuditor smtpAuditor = await _auditorFactory.CreateSmtpAuditor(notification.RequestUserId).ConfigureAwait(false);

        await smtpAuditor.LogSmtp(notification.UpdateSmtpConfigCommandResponse, cancellationToken)
                         .ConfigureAwait(false);
    }
}
