/*
 * MediatR notification carrying an external logger command's response and operation type for its
 * handler to write to the audit log.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    public sealed class ModifyExternalLoggerAuditNotification : AuditNotificationBase, INotification
    {
        internal ModifyExternalLoggerCommandResponse AuditData { get; init; }
        internal eventbus.ExternalLoggerOperationType Operation { get; init; }
    }
}
