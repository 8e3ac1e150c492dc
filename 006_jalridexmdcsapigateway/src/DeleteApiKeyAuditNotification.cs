/*
 * Carries a delete-key command response as audit data for the delete audit handler.
 */
using MediatR;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public sealed class DeleteApiKeyAuditNotification : AuditNotificationBase, INotification
    {
        internal DeleteApiKeyCommandResponse? AuditData { get; init; }
    }
}
