/*
 * Builds the MIME body of the new-user registration email by filling the "NewUserRegistered"
 * template with text merge fields from the event and a fixed pair of icon fields. The work is
 * synchronous, and the result is wrapped in a completed task to fit the async signature of the
 * base class.
 */
namespace jalridex.mdcs.notification.service
{
	using jalridex.mdcs.smtp;

	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	using MimeKit;

	using jalridex.mdss.eventbus;
	using jalridex.mdss.eventbus.common;

	internal sealed class NewUserRegisteredEmailBuilder : EmailBuilderService
	{
		private readonly IEmailTemplateBuilder _emailTemplateBuilder;

		internal NewUserRegisteredEmailBuilder(IEmailTemplateBuilder emailTemplateBuilder)
		{
			_emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
		}

		protected override Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// The message must really be a NewUserEvent; any other type fails here with
			// InvalidCastException.
			NewUserEvent newUserRegisteredEvent = (NewUserEvent)eventBusInternalMessage;
			// The host name is used as a plain prefix, so a host "h" gives "h/settings/users",
			// which points at the user settings page rather than the login page.
			string loginUrl = $"{hostName}/settings/users";
			IEnumerable<MergeField> mergeFields = GenerateMergeFields(newUserRegisteredEvent.UserFullName, newUserRegisteredEvent.UserEmail, newUserRegisteredEvent.UserName, loginUrl, newUserRegisteredEvent.AccountRegistrationDate);
			IEnumerable<MergeField> imageMergeFields = GenerateImageMergeFields();
			MimeEntity templateBody;
			try
			{
				templateBody = _emailTemplateBuilder.CreateEmailTemplate("NewUserRegistered", mergeFields, imageMergeFields);
			}
			catch (Exception ex)
			{
				// Any template failure is rewrapped with only its message, so the original
				// exception type and stack trace are lost.
				throw new FailedToCreateEmailTemplateException(ex.Message);
			}

			return Task.FromResult(templateBody);
		}

		private static IEnumerable<MergeField> GenerateMergeFields(string userFullName, string userEmail, string username, string userUrl,
																	DateTime accountRegistrationDate)
		{
			// The registration date is turned into localized text before it becomes a merge field.
			string accountRegistrationDateStr = EmailNotificationLocalizationMessage.NewUserRequestRegistrationDate(accountRegistrationDate);
			// There are six fields; CurrentYear uses no event data.
			IEnumerable<MergeField> mergeFields = new List<MergeField>
			{
				MergeFieldFactory.CurrentYear(),
				MergeFieldFactory.UserFullName(userFullName),
				MergeFieldFactory.UserEmail(userEmail),
				MergeFieldFactory.UserUserName(username),
				MergeFieldFactory.UserUrl(userUrl),
				MergeFieldFactory.UserRegistrationDate(accountRegistrationDateStr)
			};
			return mergeFields;
		}

		/// <summary>
		/// Every call returns the same two icons, the logo and the user icon.
		/// </summary>
		private static IEnumerable<MergeField> GenerateImageMergeFields()
		{
			IEnumerable<MergeField> mergeFields = new List<MergeField>
			{
				MergeFieldIconFactory.Logo,
				MergeFieldIconFactory.User
			};
			return mergeFields;
		}
	}
}
