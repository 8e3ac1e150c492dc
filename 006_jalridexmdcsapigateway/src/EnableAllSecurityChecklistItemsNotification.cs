/*
 * MediatR notification wrapping the enable-all response as AuditData for auditing.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class EnableAllSecurityChecklistItemsNotification: AuditNotificationBase, INotification
{
    internal EnableAllSecurityChecklistItemsCommandResponse AuditData { get; init; }
}
