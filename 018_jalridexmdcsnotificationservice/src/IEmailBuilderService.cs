/*
 * Declares a builder that turns an event bus message and SMTP settings into a MimeKit MimeEntity,
 * asynchronously and cancellably.
 */
using MimeKit;
using jalridex.mdcs.models;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    public interface IEmailBuilderService
    {
        Task<MimeEntity> GetEmailTemplate(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default);
    }
}
