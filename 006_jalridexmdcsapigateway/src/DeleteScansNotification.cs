/*
 * MediatR notification carrying a delete-scans response as audit data, alongside the base class's
 * audit fields.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScansNotification : AuditNotificationBase, INotification
{
    internal DeleteScansCommandResponse AuditData { get; init; }
}
