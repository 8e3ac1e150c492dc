/*
 * Handles the processed-request event by emailing only the user the request was about. It gets the
 * template from the email details factory, chooses a subject based on whether the account was
 * activated, and sends through SendNotification in the base class.
 */
namespace jalridex.mdcs.notification.service
{
	using jalridex.mdcs.models;
	using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
	using jalridex.mdcs.common;
	using jalridex.mdcs.data.layer;
	using jalridex.mdcs.smtp;

	using MimeKit;

	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	using jalridex.mdss.eventbus.common;
	using jalridex.mdss.eventbus;

	internal sealed class NewUserRequestProcessedEventHandler : EventHandlerService
	{
		internal NewUserRequestProcessedEventHandler(IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IEmailDetailsFactory emailDetailsFactory)
			: base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory) { }

		public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			NewUserEvent newUserRequestProcessedEvent = (NewUserEvent)eventBusInternalMessage;
			// Unlike the registration handler, this one does no user lookup of its own before
			// fetching the template.
			MimeEntity? newUserRequestProcessedEmailTemplate = await EmailDetailsFactory.GetEmailTemplate(EmailNotificationType.NewUserRequestProcessed, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);
			string emailSubject = EmailNotificationLocalizationMessage.NewUserRequestProcessedEmailSubject(newUserRequestProcessedEvent.IsUserAccountActivated);
			// The single recipient is the UserEmail from the event, taken as is and not checked
			// against stored users.
			IEnumerable<string> recipients = new List<string> { newUserRequestProcessedEvent.UserEmail };

			return await SendNotification(smtpConfig, newUserRequestProcessedEmailTemplate, emailSubject, recipients, EmailNotificationType.NewUserRequestProcessed, cancellationToken).ConfigureAwait(false);
		}
	}
}
