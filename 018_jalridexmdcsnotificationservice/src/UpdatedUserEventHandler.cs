/*
 * Sends the notice that a user's account information was updated. The event's UserId is looked up
 * only to confirm that the user exists; a missing user is logged and raised as
 * FailedToProcessNotificationEventException. The email uses the UpdatedUser template and a fixed
 * localized subject, and it goes to the event's EmailAddressToUse rather than the stored user's
 * address. The result from SendNotification is returned unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    internal sealed class UpdatedUserEventHandler : EventHandlerService
    {
        /// <summary>
        /// Adds no dependencies of its own; all of them are handed to the base class.
        /// </summary>
        public UpdatedUserEventHandler(IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IUserProvider userProvider, IEmailDetailsFactory emailDetailsFactory)
            : base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory)
        {
        }

        public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage,
            Smtp smtpConfig,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Throws InvalidCastException for any message that is not an UpdatedUserEvent.
            var updatedUserEvent = (UpdatedUserEvent)eventBusInternalMessage;
            var userFound = await UserProvider.GetById(updatedUserEvent.UserId, cancellationToken).ConfigureAwait(false);
            if(userFound == null)
            {
                var errorMessage = $"Failed to send email notification for user information update - user {updatedUserEvent.UserId} not found";
                Serilog.Log.Error("Failed to send email notification for user information update - user {userId} not found", updatedUserEvent.UserId);
                throw new FailedToProcessNotificationEventException(errorMessage);
            }

            var updateUserNotificationTemplate = await EmailDetailsFactory.GetEmailTemplate(EmailNotificationType.UpdatedUser, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);
            var emailSubject = EmailNotificationLocalizationMessage.UpdateUserEmailSubject;
            // A one-element list is built because only the address carried in the event receives
            // this email.
            return await SendNotification(smtpConfig, updateUserNotificationTemplate, emailSubject, new List<string>{ updatedUserEvent.EmailAddressToUse }, EmailNotificationType.UpdatedUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
