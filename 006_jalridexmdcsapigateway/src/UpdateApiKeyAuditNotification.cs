/*
 * Carries an update-key command response as audit data for the update audit handler.
 */
using MediatR;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public sealed class UpdateApiKeyAuditNotification : AuditNotificationBase, INotification
    {
        internal UpdateApiKeyCommandResponse? AuditData { get; init; }
    }
}
