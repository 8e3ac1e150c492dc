/*
 * Writes an audit entry for an external logger change. It first builds an auditor for the user in
 * the notification's RequestUserId, then passes that auditor the command response and operation.
 * Cancellation is checked before the auditor is created; creating it takes no token, and only the
 * logging call receives one.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    public class ModifyExternalLoggerAuditNotificationHandler : INotificationHandler<ModifyExternalLoggerAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public ModifyExternalLoggerAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        public async Task Handle(ModifyExternalLoggerAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The auditor is created per notification, bound to the requesting user.
            var auditor = await _auditorFactory.CreateExternalLoggersAuditor(notification.RequestUserId).ConfigureAwait(false);

            await auditor.LogExternalLoggerModified(notification.AuditData, notification.Operation, cancellationToken).ConfigureAwait(false);
        }
    }
}
