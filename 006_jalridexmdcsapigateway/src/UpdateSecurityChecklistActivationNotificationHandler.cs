/*
 * Audits an activation change by creating a security checklist auditor for the user named by
 * RequestUserId. It passes that auditor the handler's response, including the requested IsEnabled
 * value, and forwards the token only to the logging call.
 */
using System;

using MediatR;

namespace jalridex.mdcs.api.gateway;

public class UpdateSecurityChecklistActivationNotificationHandler : INotificationHandler<UpdateSecurityChecklistActivationAuditorNotification>
{
    private readonly IAuditorFactory _auditorFactory;
    
    public UpdateSecurityChecklistActivationNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }
    
    public async Task Handle(UpdateSecurityChecklistActivationAuditorNotification notification, CancellationToken cancellationToken = default)
    {
        var auditor = await _auditorFactory.CreateSecurityChecklistAuditor(notification.RequestUserId).ConfigureAwait(false);
        await auditor.LogUpdateSecurityChecklistActivation(notification.AuditData, cancellationToken).ConfigureAwait(false);
    }
}
