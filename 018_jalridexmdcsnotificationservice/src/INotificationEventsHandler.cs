/*
 * Declares an entry point that processes a bus message for a given email notification type. It
 * also declares a check that reports whether the SMTP connection described by a test event works.
 */
using jalridex.mdcs.models;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    public interface INotificationEventsHandler
    {
        Task ProcessEvent(EventBusInternalMessage eventBusInternalMessage, EmailNotificationType emailNotificationType, CancellationToken cancellationToken = default);

        Task<bool> TestSmtpConnection(TestSmtpRpcEvent testSmtpEvent, CancellationToken cancellationToken);
    }
}
