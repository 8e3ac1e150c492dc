/*
 * MediatR notification wrapping the activation change response as AuditData for the audit handler.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class UpdateSecurityChecklistActivationAuditorNotification: AuditNotificationBase, INotification
{
    internal UpdateSecurityChecklistActivationCommandResponse AuditData { get; init; }
}
