/*
 * Records an update-core-pool audit entry. For each notification it creates an auditor bound to
 * the notification's RequestUserId, then passes the notification's response data to that auditor's
 * update log call.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public class UpdateCorePoolAuditNotificationHandler : INotificationHandler<UpdateCorePoolAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public UpdateCorePoolAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(UpdateCorePoolAuditNotification notification, CancellationToken cancellationToken)
    {
        // A cancelled token stops the handler before the auditor factory is called.
        cancellationToken.ThrowIfCancellationRequested();

        var auditor = await _auditorFactory
            .CreateCorePoolAuditor(notification.RequestUserId)
            .ConfigureAwait(false);

        await auditor.LogUpdateCorePool(notification.AuditData, cancellationToken)
            .ConfigureAwait(false);
    }
}
