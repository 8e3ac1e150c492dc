/*
 * Logs an email notification config change from its update DTO.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface INotificationAuditor
    {
        Task LogEmailNotifications(UpdateEmailNotificationsConfigDto result, CancellationToken cancellationToken = default);
    }
}
