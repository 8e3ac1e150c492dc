/*
 * MediatR notification wrapping the verification response as AuditData.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class VerifySecurityChecklistNotification: AuditNotificationBase, INotification
{
    internal VerifySecurityChecklistCommandResponse AuditData { get; init; }
}
