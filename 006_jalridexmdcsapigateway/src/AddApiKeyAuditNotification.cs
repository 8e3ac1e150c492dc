/*
 * Carries an add-key command response as audit data for the add audit handler.
 */
using MediatR;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public sealed class AddApiKeyAuditNotification : AuditNotificationBase, INotification
    {
        internal AddApiKeyCommandResponse? AuditData { get; init; }
    }
}
