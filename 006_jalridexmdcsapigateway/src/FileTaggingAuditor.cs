/*
 * Turns the outcome of a scan-config update into file-tagging audit entries for the user given at
 * construction. LogFileTagging checks two optional outcomes on the result, the storage update
 * outcome and the tagging validation outcome, and handles each one present on its own, so one call
 * can write entries for both. A successful update is compared, initial against modified
 * post-action config, through PostActionsScanConfigChangeDetector; the resulting summary drives
 * one enable/disable entry plus per-tag status, key and value entries. Each failure writes a
 * single failed-update entry carrying the matching log result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.common;

namespace jalridex.mdcs.api.gateway
{
	/// <summary>
	/// The user passed to the constructor goes to AuditorBase and is read back as CurrentUser in
	/// every log call below.
	/// </summary>
	internal sealed class FileTaggingAuditor : AuditorBase, IFileTaggingAuditor
	{
		private readonly IFileTaggingLogService _fileTaggingLogService;
		private readonly IStorageProvider _storageProvider;


		public FileTaggingAuditor(IFileTaggingLogService fileTaggingLogService, IStorageProvider storageProvider,
			User currentUser) : base(currentUser)
		{
			// Both dependencies are checked here so a missing one fails at construction rather
			// than on the first log call.
			_fileTaggingLogService = fileTaggingLogService ?? throw new ArgumentNullException(nameof(fileTaggingLogService));
			_storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
		}

		public async Task LogFileTagging(UpdateScanConfigDto result, CancellationToken cancellationToken = default)
		{
			// Cancellation is checked once up front; after that the token is only handed to each
			// log call.
			cancellationToken.ThrowIfCancellationRequested();

			// A null UpdateScanConfigResult skips this whole block, so no update entry of any kind
			// is written.
			if (result.UpdateScanConfigResult.HasValue)
			{
				// Update scan config type has 3 possible values: Success, FailedStorageNotFound, FailedToUpdateStorage
				// If FailedStorageNotFound or FailedToUpdateStorage, we need to log the failed update, otherwise success
				switch (result.UpdateScanConfigResult.Value)
				{
					case UpdateScanConfigDto.UpdateScanConfigResultType.Success:
						// The detector compares the initial and modified post-action configs; the
						// storage provider is passed through to it.
						var postActionsScanConfigChangeDetector = new PostActionsScanConfigChangeDetector(result.InitialPostActionsScanConfig, result.ModifiedPostActionsScanConfig, _storageProvider);  
						var fileTaggingAuditConfig = CreateFileTaggingAuditConfig(postActionsScanConfigChangeDetector);
						
						// Success writes only change entries; if the detector reports no change
						// for the post action and no tag changes, nothing is written.
						await LogFileTaggingAudit(result, fileTaggingAuditConfig, cancellationToken).ConfigureAwait(false);
						break;
					// Log Failed update to Update scan config
					case UpdateScanConfigDto.UpdateScanConfigResultType.FailedStorageNotFound:
						await _fileTaggingLogService.LogFailedUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig, CurrentUser, result.Storage, FileTaggingLog.UpdateScanConfigLogResult.FailedStorageNotFound, cancellationToken).ConfigureAwait(false);
						break;
					// Log Failed update to Update scan config
					case UpdateScanConfigDto.UpdateScanConfigResultType.FailedToUpdateStorage:
						await _fileTaggingLogService.LogFailedUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig, CurrentUser, result.Storage, FileTaggingLog.UpdateScanConfigLogResult.FailedToUpdateStorage, cancellationToken).ConfigureAwait(false);
						break;
					default:
						// A throw here ends the call before the FileTaggingResult block runs, so
						// no tagging entry is written either.
						throw new ArgumentOutOfRangeException(nameof(result.UpdateScanConfigResult));
				}
			}

			// Evaluated regardless of the update outcome above, so a call can log both an update
			// result and a tagging failure.
			if (result.FileTaggingResult.HasValue)
			{
				// File tagging type has the following error conditions: "FailedAtLeastOneTagShouldBeEnabled", "FailedDuplicateKeys"
				switch (result.FileTaggingResult.Value)
				{
					// Only the two failure values are handled; any other FileTaggingResult value
					// reaches the default and throws.
					case UpdateScanConfigDto.FileTaggingResultType.FailedAtLeastOneTagShouldBeEnabled:
						await _fileTaggingLogService.LogFailedUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig, CurrentUser, result.Storage, FileTaggingLog.UpdateScanConfigLogResult.FailedAtLeastOneTagShouldBeEnabled, cancellationToken).ConfigureAwait(false);
						break;
					case UpdateScanConfigDto.FileTaggingResultType.FailedDuplicateKeys:
						await _fileTaggingLogService.LogFailedUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig, CurrentUser, result.Storage, FileTaggingLog.UpdateScanConfigLogResult.FailedDuplicateKeys, cancellationToken).ConfigureAwait(false);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(result.FileTaggingResult));
				}
			}
		}

		/// <summary>
		/// Writes the enable/disable entry first, then walks every tag in the summary and writes
		/// its entries in turn.
		/// </summary>
		private async Task LogFileTaggingAudit(UpdateScanConfigDto result,
			FileTaggingAuditConfig fileTaggingConfig, CancellationToken cancellationToken)
		{
			// Any changed status other than Enabled is logged as Disabled; for example Enabled
			// gives FileTaggingAction.Enabled, and any other non-NotChanged value gives
			// FileTaggingAction.Disabled.
			if (fileTaggingConfig.IsTaggingPostActionEnabled is not ChangeStatus.NotChanged)
			{
				await _fileTaggingLogService.LogSuccessfulEnableDisable(result.ModifiedPostActionsScanConfig.FileTaggingConfig,
					CurrentUser,
					result.Storage,
					fileTaggingConfig.IsTaggingPostActionEnabled == ChangeStatus.Enabled
						? FileTaggingLog.FileTaggingAction.Enabled
						: FileTaggingLog.FileTaggingAction.Disabled, cancellationToken).ConfigureAwait(false);
			}

			// The per-tag log calls are awaited one tag after another.
			await fileTaggingConfig.FileTags.ForEachAsync(async (fileTag, _) =>
			{
				// The three checks are independent, so one tag can yield up to three entries; a
				// tag with a status and a value change but no new name writes TagStatusChanged
				// then TagValuesChanged.
				if (fileTag.ChangeStatus is not ChangeStatus.NotChanged)
				{
					await _fileTaggingLogService.LogSuccessfulTagUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig,
						CurrentUser,
						result.Storage,
						FileTaggingLog.FileTaggingAction.TagStatusChanged,
						fileTag.FileTagType, cancellationToken).ConfigureAwait(false);
				}

				// A non-null CustomName alone counts as a key change; only the tag type is logged,
				// not the name.
				if (fileTag.CustomName is not null)
				{
					await _fileTaggingLogService.LogSuccessfulTagUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig,
						CurrentUser,
						result.Storage,
						FileTaggingLog.FileTaggingAction.TagKeyChanged,
						fileTag.FileTagType, cancellationToken).ConfigureAwait(false);
				}

				if (fileTag.TagListChanged is not ChangeStatus.NotChanged)
				{
					await _fileTaggingLogService.LogSuccessfulTagUpdate(result.ModifiedPostActionsScanConfig.FileTaggingConfig,
						CurrentUser,
						result.Storage,
						FileTaggingLog.FileTaggingAction.TagValuesChanged,
						fileTag.FileTagType, cancellationToken).ConfigureAwait(false);
				}
			}, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Packs the detector's post-action status change and the per-tag changes into the summary
		/// LogFileTaggingAudit consumes.
		/// </summary>
		private static FileTaggingAuditConfig CreateFileTaggingAuditConfig(PostActionsScanConfigChangeDetector postActionsScanConfigChangeDetector)
		{
			return new FileTaggingAuditConfig
			{
				IsTaggingPostActionEnabled = postActionsScanConfigChangeDetector.GetNewValueOfTaggingPostActionStatusIfChanged(),
				FileTags = CreateFileTagAudit(postActionsScanConfigChangeDetector)
			};
		}

		/// <summary>
		/// Produces one FileTagAudit for every FileTagType value, unchanged tags included;
		/// filtering by change happens in LogFileTaggingAudit.
		/// </summary>
		private static IEnumerable<FileTagAudit> CreateFileTagAudit(PostActionsScanConfigChangeDetector postActionsScanConfigChangeDetector)
		{
			var list = new List<FileTagAudit>();
			// Enum.GetValues returns the values sorted by their underlying numbers, which fixes
			// the order tags are logged in.
			foreach (FileTagType fileTagType in Enum.GetValues(typeof(FileTagType)))
			{
				var (changeStatus, customName, tagListChanged) = postActionsScanConfigChangeDetector.GetFileTagChanges(fileTagType);
				list.Add(new FileTagAudit
				{
					ChangeStatus = changeStatus,
					CustomName = customName,
					TagListChanged = tagListChanged,
					FileTagType = fileTagType
				});
			}

			// Returned as a built list, so enumerating it again does not call the detector again.
			return list;
		}
	}
}
