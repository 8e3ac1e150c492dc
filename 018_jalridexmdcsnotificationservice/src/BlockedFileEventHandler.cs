/*
 * Handles a blocked-object event by assembling and sending its notification email. ProcessEvent
 * asks the shared EmailDetailsFactory for the rendered template and loads the file by the event's
 * ObjectId for the subject and the result. It picks recipients from the first stored
 * email-notification settings and sends through the base class's SendNotification. The returned
 * result copies the recipient and failure lists from the send and adds the file name.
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
using File = jalridex.mdcs.models.File;
using jalridex.mdss.remediations.service;

namespace jalridex.mdcs.notification.service
{
    /// <inheritdoc cref="EventHandlerService"/>
    internal sealed class BlockedFileEventHandler : EventHandlerService
    {
        private readonly IFileProvider _fileProvider;
        private readonly IEmailNotificationsProvider _emailNotificationProvider;

        public BlockedFileEventHandler(
            IFileProvider fileProvider,
            IManagedAesFactory managedAesFactory,
            IMailDeliveryFactory mailDeliveryFactory,
            IUserProvider userProvider,
            IEmailNotificationsProvider emailNotificationProvider,
            IEmailDetailsFactory emailDetailsFactory) : base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory)
        {
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _emailNotificationProvider = emailNotificationProvider ?? throw new ArgumentNullException(nameof(emailNotificationProvider));
        }

        /// <inheritdoc cref="EventHandlerService.ProcessEvent(EventBusInternalMessage, Smtp, CancellationToken)"/>
        public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cast fails with InvalidCastException for any message that is not an
            // ObjectPostProcessedEvent.
            var blockedFileEvent = (ObjectPostProcessedEvent)eventBusInternalMessage;

            // Email template
            var blockedFileEmailTemplate = await EmailDetailsFactory
                .GetEmailTemplate(EmailNotificationType.BlockedFile, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);

            // Loaded here for the subject line, the owner-based recipients and the FileName of the
            // returned result.
            var blockedFile = await _fileProvider.GetById(blockedFileEvent.ObjectId, cancellationToken).ConfigureAwait(false);

            // Email subject
            var emailSubject = EmailNotificationLocalizationMessage.BlockedFileEmailSubject(blockedFile);

            var blockedFileEmailRecipients = await GetBlockedFileEmailRecipients(blockedFile, cancellationToken).ConfigureAwait(false);

            // Send email

            var sendResult = await SendNotification(smtpConfig, blockedFileEmailTemplate, emailSubject, blockedFileEmailRecipients, EmailNotificationType.BlockedFile, cancellationToken).ConfigureAwait(false);

            return new SendNotificationResult
            {
                AllRecipients = sendResult.AllRecipients,
                FailedToSendEmailAddresses = sendResult.FailedToSendEmailAddresses,
                FileName = blockedFile.Name
            };
        }

        /// <summary>
        /// Chooses recipients by the RecipientsType in the first email-notification settings
        /// record. Missing settings or config leave the type null, which falls to the default
        /// branch and throws ArgumentOutOfRangeException, as does any value not listed.
        /// </summary>
        private async Task<IEnumerable<string>> GetBlockedFileEmailRecipients(FileBase blockedFile, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var emailNotifications = await _emailNotificationProvider.GetFirst(cancellationToken).ConfigureAwait(false);

            // Stays empty unless the owner has a non-blank address, so each branch below needs
            // only one blank check.
            var blockedFileOwnerEmail = string.Empty;

            var fileOwner = blockedFile.FileOwner;
            if (!string.IsNullOrWhiteSpace(fileOwner?.EmailAddress))
            {
                blockedFileOwnerEmail = fileOwner.EmailAddress;
            }

            var recipientsType = emailNotifications?.BlockedFileNotificationsConfig?.RecipientsType;

            switch (recipientsType)
            {
                case BlockedFileNotificationsRecipientsType.AllRegisteredUsers:
                    // Returns the registered-user addresses as given, without adding the owner.
                    return await EmailDetailsFactory.GetRegisteredUsersEmails(cancellationToken).ConfigureAwait(false);
                case BlockedFileNotificationsRecipientsType.FileOwner:
                    if (!string.IsNullOrWhiteSpace(blockedFileOwnerEmail))
                    {
                        return new[] { blockedFileOwnerEmail };
                    }

                    // No owner address means an empty recipient list; the gap is logged at
                    // Information level rather than treated as an error.
                    LogNoFileOwner(blockedFile.GetLogInfo());

                    return new List<string>();
                case BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers:
                    // The HashSet drops duplicates, so an owner who is also a registered user is
                    // mailed once. Users {a, b} with owner b give {a, b}, while owner c gives
                    // three addresses.
                    var registeredUserEmails = (await EmailDetailsFactory.GetRegisteredUsersEmails(cancellationToken).ConfigureAwait(false)).ToHashSet();

                    if (!string.IsNullOrWhiteSpace(blockedFileOwnerEmail))
                    {
                        registeredUserEmails.Add(blockedFileOwnerEmail);
                    }
                    else
                    {
                        LogNoFileOwner(blockedFile.GetLogInfo());
                    }

                    return registeredUserEmails;
                default:
                    throw new ArgumentOutOfRangeException("blockedFileNotificationsRecipientType", recipientsType, null);
            }
        }

        private static void LogNoFileOwner(string blockedFileLogInfo)
        {
            Serilog.Log.Information(
                $"Blocked object {blockedFileLogInfo} notification could not be sent to the object owner. Object owner email address does not exist.");
        }
    }
}
