/*
 * Records an add-core-pool audit entry. For each notification it asks the factory for an auditor
 * bound to the notification's RequestUserId, then passes the notification's response data to that
 * auditor's add log call. No auditor is kept between notifications.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public class AddCorePoolAuditNotificationHandler : INotificationHandler<AddCorePoolAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public AddCorePoolAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(
        AddCorePoolAuditNotification notification,
        CancellationToken cancellationToken = default)
    {
        // A cancelled token stops the handler before any auditor is created or anything is logged.
        cancellationToken.ThrowIfCancellationRequested();

        var auditor = await _auditorFactory
            .CreateCorePoolAuditor(notification.RequestUserId)
            .ConfigureAwait(false);

        await auditor.LogAddCorePool(notification.AuditData, cancellationToken)
            .ConfigureAwait(false);
    }
}
