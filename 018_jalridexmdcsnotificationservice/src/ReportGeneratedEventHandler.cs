/*
 * Sends the email announcing a generated scan report. ProcessEvent casts the bus message to a
 * ReportGeneratedEvent and loads its scan. It builds the ReportGenerated template through the
 * inherited EmailDetailsFactory and reads the first stored email notification settings to choose
 * recipients. It then passes everything to the inherited SendNotification. Recipients are either
 * the scan's owner alone or every registered user, and the returned result adds the scan name to
 * the send outcome.
 */
using MimeKit;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
using jalridex.mdcs.common;
using jalridex.mdcs.smtp;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service
{
    internal sealed class ReportGeneratedEventHandler : EventHandlerService
    {
        private readonly IScanProvider _scanProvider;
        private readonly IEmailNotificationsProvider _emailNotificationsProvider;

        /// <summary>
        /// Only the scan provider and the notification settings provider are null-checked here; the
        /// other dependencies go straight to the base constructor.
        /// </summary>
        internal ReportGeneratedEventHandler(IScanProvider scanProvider, IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IEmailNotificationsProvider emailNotificationsProvider, IEmailDetailsFactory emailDetailsFactory)
            : base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory)
        {
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        }

        public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage,
            Smtp smtpConfig,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The cast throws InvalidCastException for any other message type, so only
            // report-generated events may be routed to this handler.
            var reportGeneratedEvent = (ReportGeneratedEvent)eventBusInternalMessage;
            // The scan is loaded first, so a missing scan fails before any template or settings
            // lookup is made.
            var scan = await GetScan(reportGeneratedEvent.ScanId, cancellationToken).ConfigureAwait(false);

            var reportGeneratedEmailTemplate = await EmailDetailsFactory.GetEmailTemplate(EmailNotificationType.ReportGenerated, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);
            var emailSubject = EmailNotificationLocalizationMessage.ScanReportGeneratedEmailSubject(scan.Name);
            var emailNotificationConfig = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
            // The recipient rule comes from GeneratedReportNotificationsConfig on the first
            // notification settings record returned by GetFirst.
            var recepients = await GetEmailRecipients(scan, emailNotificationConfig.GeneratedReportNotificationsConfig.RecipientsType, cancellationToken).ConfigureAwait(false);
            var notificationResult = await SendNotification(smtpConfig, reportGeneratedEmailTemplate, emailSubject, recepients, EmailNotificationType.ReportGenerated, cancellationToken).ConfigureAwait(false);

            // A new result is built so that ScanName can be set next to the recipient lists copied
            // from SendNotification's result.
            return new SendNotificationResult
            {
                AllRecipients = notificationResult.AllRecipients,
                FailedToSendEmailAddresses = notificationResult.FailedToSendEmailAddresses,
                ScanName = scan.Name
            };
        }

        /// <summary>
        /// OwnerOnly looks up the user by the scan's UserId and returns a one-element list with
        /// that user's email. AllRegisteredUsers delegates to EmailDetailsFactory. Any other enum
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private async Task<IEnumerable<string>> GetEmailRecipients(Scan scan, GeneratedReportNotificationsRecipientsType recipientsType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (recipientsType)
            {
                case GeneratedReportNotificationsRecipientsType.OwnerOnly:
                    var creator = await UserProvider.GetById(scan.UserId, cancellationToken).ConfigureAwait(false);
                    return new List<string>
                    {
                        creator.Email
                    };
                case GeneratedReportNotificationsRecipientsType.AllRegisteredUsers:
                    return await EmailDetailsFactory.GetRegisteredUsersEmails(cancellationToken).ConfigureAwait(false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(recipientsType), recipientsType, null);
            }
        }

        /// <summary>
        /// Returns the scan when found. Otherwise it logs an error and throws
        /// FailedToProcessNotificationEventException, so callers never receive a null scan.
        /// </summary>
        private async Task<Scan> GetScan(string scanId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = await _scanProvider.GetById(scanId, cancellationToken).ConfigureAwait(false);
            if (item != null)
            {
                return item;
            }
            // The interpolated text goes into the exception, while the log call below passes
            // scanId as a structured Serilog property.
            var errorMessage = $"Failed to send email notification with generated report - scan with id {scanId} not found";
            Serilog.Log.Error("Failed to send email notification with generated report - scan with id {scanId} not found", scanId);
            throw new FailedToProcessNotificationEventException(errorMessage);
        }
    }
}
