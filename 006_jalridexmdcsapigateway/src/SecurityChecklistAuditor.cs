/*
 * Writes security checklist audit entries for the user given at construction: verification,
 * activation change, enable-all and single-item updates. Each method maps its response result to a
 * log result, throws ArgumentOutOfRangeException for an unmapped value before logging, and logs at
 * Info for Success and at Error for anything else. The three checklist-wide actions share
 * LogActionOnSecurityChecklist and differ in the action passed, while item updates go through
 * LogUpdateSecurityChecklistItemMessage, which also covers a missing item. The alias pins
 * SecurityChecklistAction to the models namespace.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using SecurityChecklistAction = jalridex.mdcs.models.SecurityChecklistAction;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class SecurityChecklistAuditor : AuditorBase, ISecurityChecklistAuditor
	{
		private readonly ISecurityChecklistLogService _securityChecklistLogService;

		internal SecurityChecklistAuditor(ISecurityChecklistLogService securityChecklistLogService,
			User currentUser) : base(currentUser)
		{
			_securityChecklistLogService = securityChecklistLogService ?? throw new ArgumentNullException(nameof(securityChecklistLogService));
		}

		public async Task LogVerifySecurityChecklist(VerifySecurityChecklistCommandResponse response, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// FailedToCheckStorage is recorded as FailedToCheckStorage. The activation and
			// enable-all methods apply the same mapping.
			var result = response.Result switch
			{
				VerifySecurityChecklistCommandResponse.ResultType.Success => SecurityChecklistLogResult.Success,
				VerifySecurityChecklistCommandResponse.ResultType.FailedToCheckStorage =>
					SecurityChecklistLogResult.FailedToCheckStorage,
				VerifySecurityChecklistCommandResponse.ResultType.Failed => SecurityChecklistLogResult.Failed,
				_ => throw new ArgumentOutOfRangeException(nameof(response.Result))
			};

			// The log level is picked from the raw response result; for example Failed gives
			// AuditLogLevel.Error with SecurityChecklistLogResult.Failed.
			await _securityChecklistLogService.LogActionOnSecurityChecklist(response.Storage,
					response.Result == VerifySecurityChecklistCommandResponse.ResultType.Success
						? AuditLogLevel.Info
						: AuditLogLevel.Error, CurrentUser,
					SecurityChecklistAction.Verify, result, cancellationToken)
				.ConfigureAwait(false);
		}

		public async Task LogUpdateSecurityChecklistItem(UpdateSecurityChecklistItemDto updateSecurityChecklistItemDto,
			CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Item updates use their own result enum, separate from the checklist-wide one, and
			// each failure keeps a distinct value.
			var result = updateSecurityChecklistItemDto.Result switch
			{
				UpdateSecurityChecklistItemDto.ResultType.Success => SecurityChecklistItemLogResult.Success,
				UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemCannotRetrieveItem =>
					SecurityChecklistItemLogResult.CannotRetrieveItem,
				UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotFound =>
					SecurityChecklistItemLogResult.StorageNotFound,
				UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3 =>
					SecurityChecklistItemLogResult.StorageNotOfTypeAmazonS3,
				UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotFound =>
					SecurityChecklistItemLogResult.ChecklistNotFound,
				UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotEnabled =>
					SecurityChecklistItemLogResult.ChecklistNotEnabled,
				_ => throw new ArgumentOutOfRangeException(nameof(updateSecurityChecklistItemDto.Result))
			};

			// The item comes from the response and may be null; the helper below decides what to
			// log in that case.
			await LogUpdateSecurityChecklistItemMessage(updateSecurityChecklistItemDto.Storage,
				updateSecurityChecklistItemDto.Result == UpdateSecurityChecklistItemDto.ResultType.Success
					? AuditLogLevel.Info
					: AuditLogLevel.Error, updateSecurityChecklistItemDto.Item, result, cancellationToken).ConfigureAwait(false);
		}

		public async Task LogUpdateSecurityChecklistActivation(UpdateSecurityChecklistActivationCommandResponse response, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var result = response.Result switch
			{
				UpdateSecurityChecklistActivationCommandResponse.ResultType.Success => SecurityChecklistLogResult.Success,
				UpdateSecurityChecklistActivationCommandResponse.ResultType.FailedToCheckStorage =>
					SecurityChecklistLogResult.FailedToCheckStorage,
				UpdateSecurityChecklistActivationCommandResponse.ResultType.Failed => SecurityChecklistLogResult.Failed,
				_ => throw new ArgumentOutOfRangeException(nameof(response.Result))
			};

			// The action follows the requested state, not the outcome, so a failed attempt to
			// enable is still logged as Enable, at Error level.
			await _securityChecklistLogService.LogActionOnSecurityChecklist(response.Storage,
					response.Result == UpdateSecurityChecklistActivationCommandResponse.ResultType.Success
						? AuditLogLevel.Info
						: AuditLogLevel.Error, CurrentUser,
					response.IsEnabled ? SecurityChecklistAction.Enable : SecurityChecklistAction.Disable, result, cancellationToken)
				.ConfigureAwait(false);
		}

		public async Task LogEnableAllSecurityChecklistItems(
			EnableAllSecurityChecklistItemsCommandResponse response, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var result = response.Result switch
			{
				EnableAllSecurityChecklistItemsCommandResponse.ResultType.Success => SecurityChecklistLogResult.Success,
				EnableAllSecurityChecklistItemsCommandResponse.ResultType.FailedToCheckStorage =>
					SecurityChecklistLogResult.FailedToCheckStorage,
				EnableAllSecurityChecklistItemsCommandResponse.ResultType.Failed => SecurityChecklistLogResult.Failed,
				_ => throw new ArgumentOutOfRangeException(nameof(response.Result))
			};

			// Enable-all has a fixed action; only the result and level vary.
			await _securityChecklistLogService.LogActionOnSecurityChecklist(response.Storage,
					response.Result == EnableAllSecurityChecklistItemsCommandResponse.ResultType.Success
						? AuditLogLevel.Info
						: AuditLogLevel.Error, CurrentUser,
					SecurityChecklistAction.EnableAllItems, result, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// A null item is logged with the Unknown title and the ItemNotFound action, because
		/// there is no title or state to report.
		/// </summary>
		private async Task LogUpdateSecurityChecklistItemMessage(Storage storage, AuditLogLevel auditLogLevel,
			SecurityChecklistItemDto item, SecurityChecklistItemLogResult result, CancellationToken cancellationToken)
		{
			// With an item present, its title is logged and its IsEnabled flag picks Enable or
			// Disable.
			if (item != null)
			{
				await _securityChecklistLogService.LogUpdateSecurityChecklistItem(storage,
					auditLogLevel,
					item.Title,
					item.IsEnabled
						? SecurityChecklistItemAction.Enable
						: SecurityChecklistItemAction.Disable,
					CurrentUser, result, cancellationToken).ConfigureAwait(false);
			}
			else
			{
				await _securityChecklistLogService.LogUpdateSecurityChecklistItem(storage,
					auditLogLevel,
					SecurityChecklistItemTitle.Unknown,
					SecurityChecklistItemAction.ItemNotFound,
					CurrentUser, result, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
