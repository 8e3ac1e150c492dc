/*
 * Base for email builders that picks the host name from the SMTP settings and hands message
 * building to a subclass.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;

namespace jalridex.mdcs.notification.service
{
    internal abstract class EmailBuilderService : IEmailBuilderService
    {
        public Task<MimeEntity> GetEmailTemplate(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default)
        {
            var hostName = smtpConfig.BaseUrl;
            // A null or empty BaseUrl falls back to the local address, so subclasses always
            // receive a non-empty host name.
            if (string.IsNullOrEmpty(hostName))
            {
                hostName = "http://localhost";
            }

            return CreateEmailTemplate(eventBusInternalMessage, hostName, cancellationToken);
        }
        /// <summary>
        /// Subclasses build the MIME body from the event and resolved host name; the token is
        /// passed through unchanged.
        /// </summary>
        protected abstract Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default);
    }
}
