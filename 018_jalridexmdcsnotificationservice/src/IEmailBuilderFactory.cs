/*
 * Declares a factory that picks an email builder for a notification type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.notification.service
{
    internal interface IEmailBuilderFactory
    {
        IEmailBuilderService CreateEmailBuilderService(EmailNotificationType emailType);
    }
}
