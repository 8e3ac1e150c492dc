/*
 * Abstract base for event handlers that turn an event-bus message into email notifications.
 * Derived classes implement ProcessEvent and use the protected UserProvider and
 * EmailDetailsFactory fields. They then call SendNotification, which sends one message per
 * recipient through a mail delivery built by the factory. A failure for one recipient is logged
 * and recorded but does not stop the others. The caller gets back both the failed addresses and
 * the full recipient list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.notification.service
{
    /// <summary>
    /// EventHandlerService
    /// </summary>
    internal abstract class EventHandlerService : IEventHandlerService
    {
        /// <summary>
        /// ManagedAesFactory
        /// </summary>
        private readonly IManagedAesFactory _managedAesFactory;
        /// <summary>
        /// MailDeliveryFactory
        /// </summary>
        private readonly IMailDeliveryFactory _mailDeliveryFactory;
        /// <summary>
        /// UserProvider
        /// </summary>
        protected readonly IUserProvider UserProvider;
        /// <summary>
        /// EmailDetailsFactory
        /// </summary>
        protected readonly IEmailDetailsFactory EmailDetailsFactory;
        /// <summary>
        /// Process Event
        /// </summary>
        /// <param name="eventBusInternalMessage"></param>
        /// <param name="smtpConfig"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public abstract Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="managedAesFactory"></param>
        /// <param name="mailDeliveryFactory"></param>
        /// <param name="userProvider"></param>
        /// <param name="emailDetailsFactory"></param>
        protected EventHandlerService(IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory,
            IUserProvider userProvider, IEmailDetailsFactory emailDetailsFactory)
        {
            // All four dependencies are required, and a null argument throws
            // ArgumentNullException, so derived handlers can use the fields without null checks.
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            UserProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _mailDeliveryFactory = mailDeliveryFactory ?? throw new ArgumentNullException(nameof(mailDeliveryFactory));
            EmailDetailsFactory = emailDetailsFactory ?? throw new ArgumentNullException(nameof(emailDetailsFactory));
        }

        /// <summary>
        /// Sends an email notification with the given entity and with the details from the given smtp config to recipient addresses
        /// </summary>
        /// <param name="smtpConfig"><see cref="Smtp"/></param>
        /// <param name="notificationTemplate"><see cref="MimeEntity"/></param>
        /// <param name="subject"></param>
        /// <param name="recipientAddresses"><see cref="List{String}"/></param>
        /// <param name="emailNotificationType"><see cref="EmailNotificationType"/></param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
        /// <returns><see cref="SendNotificationResult"/></returns>
        protected async Task<SendNotificationResult> SendNotification(Smtp smtpConfig, MimeEntity notificationTemplate, string subject, IEnumerable<string> recipientAddresses, EmailNotificationType emailNotificationType, CancellationToken cancellationToken)
        {
            // A token that is already cancelled throws OperationCanceledException before any
            // delivery is created.
            cancellationToken.ThrowIfCancellationRequested();

            var failedToSendEmailAddresses = new List<string>();

            // The sequence is materialized once, so it is enumerated only a single time and the
            // same list can be returned as AllRecipients; a null sequence makes ToList throw.
            var emailAddressesList = recipientAddresses.ToList();

            // An empty list produces a result with both lists empty. A duplicate address is sent
            // to once per occurrence.
            foreach (var emailAddress in emailAddressesList)
            {
                // Cancellation between recipients throws out of the method, so no result is
                // returned even though earlier emails were already sent.
                cancellationToken.ThrowIfCancellationRequested();

                // Every recipient's message shares the same notificationTemplate instance as its
                // content.
                var emailMessage = new EmailMessage
                {
                    Content = notificationTemplate,
                    RecipientAddress = emailAddress,
                    SenderAddress = smtpConfig.SenderAddress,
                    SenderName = smtpConfig.SenderName,
                    Subject = subject
                };

                // A new delivery is built for each recipient. It sits outside the try block, so an
                // exception from the factory ends the whole loop instead of being recorded.
                var mailDelivery = _mailDeliveryFactory.CreateMailDelivery(_managedAesFactory, smtpConfig, emailMessage);

                // Any exception from SendAsync is logged and the address is recorded as failed,
                // and the loop goes on to the next recipient.
                try
                {
                    await mailDelivery.SendAsync(cancellationToken).ConfigureAwait(false);
                    Log.Information("Email notification for {emailNotificationType} was sent to email address: {emailAddress}",
                        emailNotificationType,
                        emailAddress);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to send email notification to emailAddress: {emailAddress}", emailAddress);

                    failedToSendEmailAddresses.Add(emailAddress);
                }
            }

            // With recipients a, b and c where only b fails, FailedToSendEmailAddresses is [b] and
            // AllRecipients is [a, b, c].
            return new SendNotificationResult
            {
                FailedToSendEmailAddresses = failedToSendEmailAddresses,
                AllRecipients = emailAddressesList
            };
        }
    }
}
