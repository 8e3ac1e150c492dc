/*
 * Base for MediatR notifications, carrying the id of the user whose request raised it.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    public abstract class AuditNotificationBase : INotification
    {
        public string RequestUserId { get; init; }
    }
}
