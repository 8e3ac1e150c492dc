/*
 * Compares the email notification settings before and after an update and writes an audit entry
 * for each checked setting that differs, for the user given at construction. A failed update
 * writes one failed-settings entry and compares nothing. On success three section checks run
 * together: generated reports, user requests and blocked files. The generated-report and
 * blocked-file sections log enabled-state and recipient-type changes, while the user-request
 * section logs only enabled-state changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class NotificationAuditor : AuditorBase, INotificationAuditor
	{
		private readonly INotificationLogService _notificationLogService;

		public NotificationAuditor(INotificationLogService notificationLogService, User currentUser) : base(currentUser)
		{
			_notificationLogService = notificationLogService ?? throw new ArgumentNullException(nameof(notificationLogService));
		}

		public async Task LogEmailNotifications(UpdateEmailNotificationsConfigDto result, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (result.Result == UpdateEmailNotificationsConfigDto.ResultType.Success)
			{
				var newEmailNotificationsConfig = result.NewEmailNotificationsConfig;
				var initialEmailNotificationsConfig = result.InitialEmailNotificationsConfig;

				// The three checks start together, so their entries may be written in any order;
				// WhenAll waits for all of them and rethrows if any fails.
				await Task.WhenAll(
						LogGeneratedReportNotifications(newEmailNotificationsConfig, initialEmailNotificationsConfig, cancellationToken),
						LogUserRequestNotifications(newEmailNotificationsConfig, initialEmailNotificationsConfig, cancellationToken),
						LogBlockedFileNotifications(newEmailNotificationsConfig, initialEmailNotificationsConfig, cancellationToken))
					.ConfigureAwait(false);

			}
			else
			{
				// Any result other than Success lands here, with no detail of which setting
				// failed.
				await _notificationLogService.LogUpdateEmailNotificationsSettingsFailed(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task LogGeneratedReportNotifications(EmailNotificationsConfig newEmailNotificationsConfig,
			EmailNotificationsConfig initialEmailNotificationsConfig, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// With no initial config the right side is null, so any non-null new value counts as a
			// change and gets logged.
			if (newEmailNotificationsConfig.GeneratedReportNotificationsConfig.IsEnabled !=
				initialEmailNotificationsConfig?.GeneratedReportNotificationsConfig.IsEnabled)
			{
				// Only the new enabled state is passed; the previous one is not logged.
				await _notificationLogService.LogGeneratedReportNotificationsEnabledDisabled(CurrentUser.ToLogDto(),
					newEmailNotificationsConfig.GeneratedReportNotificationsConfig.IsEnabled, cancellationToken).ConfigureAwait(false);
			}

			// Only RecipientsType is compared, so this entry is written only when the recipient
			// type differs, and the recipients themselves are not logged.
			if (newEmailNotificationsConfig.GeneratedReportNotificationsConfig.RecipientsType !=
				initialEmailNotificationsConfig?.GeneratedReportNotificationsConfig.RecipientsType)
			{
				await _notificationLogService.LogGeneratedReportNotificationRecipientsUpdated(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task LogUserRequestNotifications(EmailNotificationsConfig newEmailNotificationsConfig,
			EmailNotificationsConfig initialEmailNotificationsConfig, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// This section has no recipient check, unlike the other two.
			if (newEmailNotificationsConfig.UserRequestNotificationsConfig.IsEnabled !=
				initialEmailNotificationsConfig?.UserRequestNotificationsConfig.IsEnabled)
			{
				await _notificationLogService.LogUserRequestNotificationsEnabledDisabled(CurrentUser.ToLogDto(),
					newEmailNotificationsConfig.UserRequestNotificationsConfig.IsEnabled, cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task LogBlockedFileNotifications(EmailNotificationsConfig newEmailNotificationsConfig,
			EmailNotificationsConfig initialEmailNotificationsConfig, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Same null handling as the generated-report check: no initial config means a change
			// is logged.
			if (newEmailNotificationsConfig.BlockedFileNotificationsConfig.IsEnabled !=
				initialEmailNotificationsConfig?.BlockedFileNotificationsConfig.IsEnabled)
			{
				await _notificationLogService.LogBlockedFileNotificationsEnabledDisabled(CurrentUser.ToLogDto(),
					newEmailNotificationsConfig.BlockedFileNotificationsConfig.IsEnabled, cancellationToken).ConfigureAwait(false);
			}

			// Logged without recipient details, on a recipient type change only.
			if (newEmailNotificationsConfig.BlockedFileNotificationsConfig.RecipientsType !=
				initialEmailNotificationsConfig?.BlockedFileNotificationsConfig.RecipientsType)
			{
				await _notificationLogService.LogBlockedFileNotificationsRecipientsUpdated(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
