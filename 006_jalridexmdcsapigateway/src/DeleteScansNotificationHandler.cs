/*
 * Records scan deletions for audit. For each notification it builds a report auditor for the
 * requesting user, then hands the notification's response data to LogRemoveReport.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public class DeleteScansNotificationHandler : INotificationHandler<DeleteScansNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public DeleteScansNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(DeleteScansNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A new auditor is created for every notification, so each log entry is tied to that
        // notification's RequestUserId.
        IReportAuditor reportAuditor = await _auditorFactory.CreateReportAuditor(notification.RequestUserId).ConfigureAwait(false);

        await reportAuditor.LogRemoveReport(notification.AuditData, cancellationToken).ConfigureAwait(false);
    }
}
