/*
 * Audits an enable-all request by creating a security checklist auditor for the user in the
 * notification's RequestUserId and handing it the response. Cancellation is checked once before
 * any work starts, and the token is then passed on to the logging call.
 */
using System;

using MediatR;

namespace jalridex.mdcs.api.gateway;

public class EnableAllSecurityChecklistItemsNotificationHandler : INotificationHandler<EnableAllSecurityChecklistItemsNotification>
{
    private readonly IAuditorFactory _auditorFactory;
    
    public EnableAllSecurityChecklistItemsNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }
    
    public async Task Handle(EnableAllSecurityChecklistItemsNotification notification, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var auditor = await _auditorFactory.CreateSecurityChecklistAuditor(notification.RequestUserId).ConfigureAwait(false);
        await auditor.LogEnableAllSecurityChecklistItems(notification.AuditData, cancellationToken).ConfigureAwait(false);
    }
}
