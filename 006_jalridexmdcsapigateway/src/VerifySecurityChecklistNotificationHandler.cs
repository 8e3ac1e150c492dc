/*
 * Audits a verification request by creating a security checklist auditor for the user in
 * RequestUserId and logging the verification response with it. A new auditor is created for each
 * notification, and the token goes only to the logging call.
 */
using System;

using MediatR;

namespace jalridex.mdcs.api.gateway;

public class VerifySecurityChecklistNotificationHandler : INotificationHandler<VerifySecurityChecklistNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public VerifySecurityChecklistNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(VerifySecurityChecklistNotification notification, CancellationToken cancellationToken)
    {
        var auditor = await _auditorFactory.CreateSecurityChecklistAuditor(notification.RequestUserId).ConfigureAwait(false);
        await auditor.LogVerifySecurityChecklist(notification.AuditData, cancellationToken).ConfigureAwait(false);
    }
}
