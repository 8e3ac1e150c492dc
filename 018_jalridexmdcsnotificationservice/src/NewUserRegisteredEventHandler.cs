/*
 * Handles a new-user registration event by emailing every administrator. It loads the new user to
 * get the full name for the subject line. It then asks the email details factory for the template,
 * collects the administrators' addresses and hands everything to SendNotification in the base
 * class.
 */
namespace jalridex.mdcs.notification.service
{
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using System.Collections.Generic;

	using jalridex.mdcs.models;
	using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
	using jalridex.mdcs.common;
	using jalridex.mdcs.data.layer;
	using jalridex.mdcs.smtp;

	using MimeKit;

	using jalridex.mdss.eventbus.common;
	using jalridex.mdss.eventbus;

	internal sealed class NewUserRegisteredEventHandler : EventHandlerService
	{
		internal NewUserRegisteredEventHandler(IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IEmailDetailsFactory emailDetailsFactory)
			: base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory) { }

		public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			NewUserEvent newUserRegisteredEvent = (NewUserEvent)eventBusInternalMessage;
			// The stored user is loaded even though the event carries a name, because the subject
			// uses the stored FullName.
			User newUser = await UserProvider.GetById(newUserRegisteredEvent.UserId, cancellationToken).ConfigureAwait(false);
			if (newUser == null)
            {
				// The formatted text becomes the exception message, while the Serilog call logs a
				// structured userId property. NotificationEventsHandler catches this exception
				// type and records it as an error.
				const string ERROR_MESSSAGE_PATTERN = "Failed to send email notification for new user registration - user {0} not found";
				string exMessage = string.Format(ERROR_MESSSAGE_PATTERN, newUserRegisteredEvent.UserId);
				Serilog.Log.Error("Failed to send email notification for new user registration - user {userId} not found", newUserRegisteredEvent.UserId);
				throw new FailedToProcessNotificationEventException(exMessage);
			}
			// The template is nullable and is passed to SendNotification without a check.
			MimeEntity? newUserRegisteredEmailTemplate = await EmailDetailsFactory.GetEmailTemplate(EmailNotificationType.NewUserRegistered, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);
			string emailSubject = EmailNotificationLocalizationMessage.NewUserRegisteredEmailSubject(newUser.FullName);
			// The recipients are the Email of every user with the Administrator role. Select is
			// lazy, so the addresses are read when the sequence is enumerated. If there are no
			// administrators, the sequence is empty.
			IEnumerable<string> recipients = (await UserProvider.GetAllWithRole(UserRole.Administrator, cancellationToken).ConfigureAwait(false)).Select(e => e.Email);

			return await SendNotification(smtpConfig, newUserRegisteredEmailTemplate, emailSubject, recipients, EmailNotificationType.NewUserRegistered, cancellationToken).ConfigureAwait(false);
		}
	}
}
