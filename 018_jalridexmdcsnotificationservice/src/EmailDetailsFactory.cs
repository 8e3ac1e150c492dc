/*
 * Supplies two pieces of email data that event handlers share: the addresses of all active users
 * and a rendered template for a given notification type. The template path uses
 * IEmailBuilderFactory to pick the builder for the type, then asks that builder for the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    internal sealed class EmailDetailsFactory : IEmailDetailsFactory
    {
        private readonly IUserProvider _userProvider;
        private readonly IEmailBuilderFactory _emailBuilderFactory;

        public EmailDetailsFactory(
            IUserProvider userProvider,
            IEmailBuilderFactory emailBuilderFactory)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _emailBuilderFactory = emailBuilderFactory ?? throw new ArgumentNullException(nameof(emailBuilderFactory));
        }

        public async Task<IEnumerable<string>> GetRegisteredUsersEmails(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var allRegisteredUsers = await _userProvider.GetAllActiveUsers(cancellationToken).ConfigureAwait(false);

            // Select is lazy, so user.Email is read when the caller enumerates rather than here;
            // BlockedFileEventHandler, for one, materialises it into a HashSet at that point.
            return allRegisteredUsers.Select(user => user.Email);
        }

        public async Task<MimeEntity> GetEmailTemplate(
            EmailNotificationType emailNotificationType,
            Smtp smtpConfig,
            EventBusInternalMessage eventBusInternalMessage,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only FailedToCreateEmailTemplateException is caught. It is logged with the type as a
            // structured property and replaced by FailedToProcessNotificationEventException, which
            // carries the message text but not the original exception. Any other exception passes
            // through unchanged.
            try
            {
                return await _emailBuilderFactory.CreateEmailBuilderService(emailNotificationType)
                    .GetEmailTemplate(eventBusInternalMessage, smtpConfig, cancellationToken).ConfigureAwait(false);
            }
            catch (FailedToCreateEmailTemplateException e)
            {
                var errorMessage =
                    $"Failed to send email notification for {emailNotificationType} because email template could not be created";
                Serilog.Log.Error(e, "Failed to send email notification for {emailNotificationType} because email template could not be created",
                    emailNotificationType);

                throw new FailedToProcessNotificationEventException(errorMessage);
            }
        }
    }
}
