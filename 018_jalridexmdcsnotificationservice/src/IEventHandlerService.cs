/*
 * Declares the contract for a handler of one event type: given a bus message and SMTP settings, it
 * sends the notification and returns a SendNotificationResult.
 */
using jalridex.mdcs.models;
using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    public interface IEventHandlerService
    {
        Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default);
    }
}
