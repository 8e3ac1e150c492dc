/*
 * Builds the MIME body of the email telling a user that their registration request was processed,
 * filling the "NewUserRequestProcessed" template. Unlike the registration builder, it first loads
 * the administrator who processed the request, so the email can show that administrator's name and
 * address. The activation flag from the event then decides the result text, the next steps and the
 * date wording.
 */
namespace jalridex.mdcs.notification.service
{
	using jalridex.mdcs.data.layer;
	using jalridex.mdcs.smtp;
	using jalridex.mdss.eventbus;

	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	using MimeKit;

	using jalridex.mdss.eventbus.common;

	internal sealed class NewUserRequestProcessedEmailBuilder : EmailBuilderService
	{
		private readonly IUserProvider _userProvider;
		private readonly IEmailTemplateBuilder _emailTemplateBuilder;

		internal NewUserRequestProcessedEmailBuilder(IUserProvider userProvider, IEmailTemplateBuilder emailTemplateBuilder)
		{
			_userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
			_emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
		}

		protected override async Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			NewUserEvent newUserRequestProcessedEvent = (NewUserEvent)eventBusInternalMessage;
			// The login link is only used inside the next-steps text.
			string loginUrl = $"{hostName}/login";
			models.User? adminUser = await _userProvider.GetById(newUserRequestProcessedEvent.ProcessedByUserId, cancellationToken).ConfigureAwait(false);
			// A missing processing administrator throws FailedToCreateEmailTemplateException
			// directly, not FailedToProcessNotificationEventException.
			if (adminUser == null)
            {
				string ex = $"User {newUserRequestProcessedEvent.ProcessedByUserId} not found";
				throw new FailedToCreateEmailTemplateException(ex);
			}
			IEnumerable<MergeField> mergeFields = GenerateMergeFields(adminUser, newUserRequestProcessedEvent.UserFullName, newUserRequestProcessedEvent.UserEmail, 
																				loginUrl, newUserRequestProcessedEvent.IsUserAccountActivated, newUserRequestProcessedEvent.AccountActivationDate);
			IEnumerable<MergeField> imageMergeFields = GenerateImageMergeFields();
			// Only the template call sits inside the try block, so errors from the user lookup or
			// from building merge fields pass through unwrapped.
			try
			{
				MimeEntity templateBody = _emailTemplateBuilder.CreateEmailTemplate("NewUserRequestProcessed", mergeFields, imageMergeFields);
				return templateBody;
			}
			catch (Exception ex)
			{
				// The failure is rewrapped with its message only, and the inner stack trace is
				// lost.
				throw new FailedToCreateEmailTemplateException(ex.Message);
			}
		}

		private static IEnumerable<MergeField> GenerateMergeFields(models.User adminUser, string userFullName, string userEmail, 
			string loginUrl, bool isAccountActivated, DateTime accountActivationDate)
		{
			// All three strings take isAccountActivated, so a single flag keeps the result, the
			// next steps and the date wording consistent in either state.
			string userNextSteps = EmailNotificationLocalizationMessage.NewUserRequestProcessedNextSteps(isAccountActivated, loginUrl);
			string processingResult = EmailNotificationLocalizationMessage.NewUserRequestProcessedResultString(isAccountActivated);
			string processedDate = EmailNotificationLocalizationMessage.NewUserRequestProcessedDate(isAccountActivated, accountActivationDate);
			// There are eight fields: the administrator's name and email come from the stored
			// user, while the requester's name and email come from the event.
			IEnumerable<MergeField> mergeFields = new List<MergeField>
			{
				MergeFieldFactory.CurrentYear(),
				MergeFieldFactory.UserFullName(userFullName),
				MergeFieldFactory.UserEmail(userEmail),
				MergeFieldFactory.ProcessingResult(processingResult),
				MergeFieldFactory.AdminFullName(adminUser.FullName),
				MergeFieldFactory.AdminEmail(adminUser.Email),
				MergeFieldFactory.UserNextSteps(userNextSteps),
				MergeFieldFactory.ProcessedDate(processedDate)
			};
			return mergeFields;
		}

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
