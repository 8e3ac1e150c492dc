/*
 * Records audit entries for storage add, update and delete, and for changes to a storage's scan
 * configuration. The storage methods log only when the command reports Success.
 * LogScanConfigStatus diffs old and new settings into small audit-config objects, where a null
 * member means "unchanged", then writes one log entry per changed setting. New-files scan settings
 * are compared directly from the NewFilesScanConfig pair (Item1 old, Item2 new). Post-action
 * settings are compared by a PostActionsScanConfigChangeDetector built over the initial and
 * modified configs. File-tagging auditing is handed to an auditor obtained from the factory for
 * the current user.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;


namespace jalridex.mdcs.api.gateway
{
    internal sealed class StorageAuditor : AuditorBase, IStorageAuditor
    {
        private readonly IStorageLogService _storageLogService;
        /// <summary>
        /// Not used directly here; it is passed into each PostActionsScanConfigChangeDetector,
        /// whose storage-name lookups are awaited below.
        /// </summary>
        private readonly IStorageProvider _storageProvider;
        /// <summary>
        /// Creates the file-tagging auditor on demand, keyed by the current user's id.
        /// </summary>
        private readonly IPostActionsAuditorFactory _postActionsAuditorFactory;

        public StorageAuditor(IStorageLogService storageLogService, 
            IStorageProvider storageProvider, 
            Models.User currentUser, 
            IPostActionsAuditorFactory postActionsAuditorFactory) : base(currentUser)
        {
            _storageLogService = storageLogService ?? throw new ArgumentNullException(nameof(storageLogService));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _postActionsAuditorFactory =
                postActionsAuditorFactory ?? throw new ArgumentNullException(nameof(postActionsAuditorFactory));
        }

        /// <summary>
        /// Logs the added storage and acting user only on Success; any other result writes nothing.
        /// </summary>
        public async Task LogAddStorage(AddStorageCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (result.Result == AddStorageCommandResponse.ResultType.Success)
            {
                await _storageLogService.LogAddStorage(result.Storage, CurrentUser,cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same rule as add: only a successful update is logged.
        /// </summary>
        public async Task LogUpdateStorage(UpdateStorageCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (result.Result == UpdateStorageCommandResponse.ResultType.Success)
            {
                await _storageLogService.LogUpdateStorage(result.Storage, CurrentUser, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only a successful delete is logged, recorded through LogRemoveStorage with the storage
        /// from the response.
        /// </summary>
        public async Task LogDeleteStorage(DeleteStorageCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (result.Result == DeleteStorageCommandResponse.ResultType.Success)
            {
                await _storageLogService.LogRemoveStorage(result.Storage, CurrentUser, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles three independent sections in order: new-files scan, file tagging plus DeepCDR,
        /// and move/delete remediation. A section is skipped when its new config is null. Audit
        /// configs are built before the success check, but entries are written only when
        /// UpdateScanConfigResult is Success. The exception is file tagging, whose call here has no
        /// result check.
        /// </summary>
        public async Task LogScanConfigStatus(UpdateScanConfigDto result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A null new config means the request did not touch new-files scanning. When it is
            // present, CreateNewFilesScanAuditConfig also reads Item1, so the old config must be
            // set too.
            if (result.NewFilesScanConfig.Item2 != null)
            {
                var newFilesScanAuditConfig = CreateNewFilesScanAuditConfig(result);

                if (result.UpdateScanConfigResult == UpdateScanConfigDto.UpdateScanConfigResultType.Success)
                {
                    await LogNewFilesScanConfigAudit(result, newFilesScanAuditConfig, CurrentUser,
                        cancellationToken).ConfigureAwait(false);
                }
            }

            //
            // Go through Post Actions
            //

            var postActionsChangeDetector = new PostActionsScanConfigChangeDetector(
                result.InitialPostActionsScanConfig,
                result.ModifiedPostActionsScanConfig,
                _storageProvider);

            // The file-tagging auditor receives the whole result and decides for itself what to
            // write.
            if (result.ModifiedPostActionsScanConfig.FileTaggingConfig != null)
            {
                var logger = await _postActionsAuditorFactory.CreateFileTaggingAuditor(CurrentUser.Id).ConfigureAwait(false);
                await logger.LogFileTagging(result, cancellationToken).ConfigureAwait(false);
            }

            if (result.ModifiedPostActionsScanConfig.DeepCdrConfig != null)
            {
                // The detector returns null for each DeepCDR value that did not change.
                var deepCdrAuditConfig = CreateDeepCdrAuditConfig(postActionsChangeDetector);

                if (result.UpdateScanConfigResult == UpdateScanConfigDto.UpdateScanConfigResultType.Success)
                {
                    await LogDeepCdrAudit(result, deepCdrAuditConfig, CurrentUser, cancellationToken)
                        .ConfigureAwait(false);
                }
            }

            // Move/delete is the last section, so returning here skips nothing else.
            if (result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig == null)
            {
                return;
            }

            // The name lookups are awaited even when the update failed; only the logging below
            // depends on success.
            var moveDeleteAuditConfig = await CreateMoveDeleteAuditConfig(postActionsChangeDetector).ConfigureAwait(false);

            if (result.UpdateScanConfigResult == UpdateScanConfigDto.UpdateScanConfigResultType.Success)
            {
                await LogMoveDeleteAudit(result, CurrentUser, moveDeleteAuditConfig, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each member is null when old and new agree, otherwise the new value. Example: old
        /// IsEnabled true and HandlingType A, new IsEnabled false and HandlingType A. The result is
        /// IsEnabled false and NewFilesHandlingType null, so only a Disabled entry is written
        /// later.
        /// </summary>
        private static NewFilesScanAuditConfig CreateNewFilesScanAuditConfig(UpdateScanConfigDto result)
        {
            return new NewFilesScanAuditConfig
            {
                IsEnabled = result.NewFilesScanConfig.Item1.IsEnabled == result.NewFilesScanConfig.Item2.IsEnabled
                    ? (bool?)null
                    : result.NewFilesScanConfig.Item2.IsEnabled,

                NewFilesHandlingType =
                    result.NewFilesScanConfig.Item1.HandlingType == result.NewFilesScanConfig.Item2.HandlingType
                        ? (Models.NewFilesHandlingType?)null
                        : result.NewFilesScanConfig.Item2.HandlingType
            };
        }

        /// <summary>
        /// Both members come from the detector, null when unchanged.
        /// </summary>
        private static DeepCdrAuditConfig CreateDeepCdrAuditConfig(PostActionsScanConfigChangeDetector postActionsScanConfigChangeDetector)
        {
            return new DeepCdrAuditConfig
            {
                IsDeepCdrEnabled = postActionsScanConfigChangeDetector.GetNewValueOfDeepCdrStatusIfChanged(),
                NewDeepCdrOption = postActionsScanConfigChangeDetector.GetNewOptionOfDeepCdrIfChanged()
            };
        }

        /// <summary>
        /// Queries the detector once per remediation type, in the order Sanitized, Allowed,
        /// Blocked, each awaiting its storage-name lookup. It then adds the blocked-file extras
        /// into one MoveDeleteAuditConfig.
        /// </summary>
        private static async Task<MoveDeleteAuditConfig> CreateMoveDeleteAuditConfig(PostActionsScanConfigChangeDetector postActionsScanConfigChangeDetector)
        {
            var (isSanitizedFilesRemediationEnabled, storageWhereToMoveSanitizedFiles) =
                await CreateFilesRemediationAuditConfig(postActionsScanConfigChangeDetector,
                    Models.MoveRemediationType.Sanitized).ConfigureAwait(false);

            var (isAllowedFilesRemediationEnabled, storageWhereToMoveFilesWithNoThreats) =
                await CreateFilesRemediationAuditConfig(postActionsScanConfigChangeDetector,
                        Models.MoveRemediationType.Allowed)
                    .ConfigureAwait(false);


            var (isBlockedFilesRemediationEnabled, storageWhereToMoveBlockedFiles) = await CreateFilesRemediationAuditConfig(postActionsScanConfigChangeDetector,
                    Models.MoveRemediationType.Blocked).ConfigureAwait(false);

            // Positional deconstruction, so this order must match the five-element tuple returned
            // by GetAdditionalBlockedFileRemediationConfig.
            var (newMoveDeleteOptionForBlockedFiles,
                    shouldTreatFilesWithSensitiveDataAsBlocked,
                    shouldTreatFilesWithVulnerabilitiesAsBlocked,
                    strictBlockFileStrategy,
                    configurableBlockFileStrategy) =
                postActionsScanConfigChangeDetector.GetAdditionalBlockedFileRemediationConfig();

            return new MoveDeleteAuditConfig
            {
                IsSanitizedFilesRemediationEnabled = isSanitizedFilesRemediationEnabled,
                StorageWhereToMoveSanitizedFiles = storageWhereToMoveSanitizedFiles,

                IsAllowedFilesRemediationEnabled = isAllowedFilesRemediationEnabled,
                StorageWhereToMoveAllowedFiles = storageWhereToMoveFilesWithNoThreats,

                IsBlockedFilesRemediationEnabled = isBlockedFilesRemediationEnabled,
                NewMoveDeleteOptionForBlockedFiles = newMoveDeleteOptionForBlockedFiles,
                StorageWhereToMoveBlockedFiles = storageWhereToMoveBlockedFiles,

                ShouldTreatFilesWithSensitiveDataAsBlocked = shouldTreatFilesWithSensitiveDataAsBlocked,
                ShouldTreatFilesWithVulnerabilitiesAsBlocked = shouldTreatFilesWithVulnerabilitiesAsBlocked,

                StrictBlockFileStrategy = strictBlockFileStrategy,
                ConfigurableBlockFileStrategy = configurableBlockFileStrategy
            };
        }

        /// <summary>
        /// Pairs the changed enabled flag, which is null when unchanged, with the destination
        /// storage name for one remediation type. Callers treat a null or whitespace name as no
        /// destination change.
        /// </summary>
        private static async Task<(bool? isFilesRemediationEnabled, string storageWhereToMoveFiles)> CreateFilesRemediationAuditConfig(PostActionsScanConfigChangeDetector postActionsScanConfigChangeDetector, 
            Models.MoveRemediationType moveRemediationType)
        {
            var isFilesRemediationEnabled =
                postActionsScanConfigChangeDetector.GetNewValueOfRemediationIfChanged(moveRemediationType);

            var storageWhereToMoveFiles =
                await postActionsScanConfigChangeDetector.GetNameOfStorageWhereToMoveFilesIfChanged(moveRemediationType).ConfigureAwait(false);

            return (isFilesRemediationEnabled, storageWhereToMoveFiles);
        }

        //
        // Logging methods
        //
        private async Task LogNewFilesScanConfigAudit(UpdateScanConfigDto result,
            NewFilesScanAuditConfig newFilesScanConfig,
            Models.User user,
            CancellationToken cancellationToken)
        {
            // Can write two entries for one update. If the enabled flag flipped to true and the
            // handling type also changed, LogRtpScan is called with Enabled and then with Changed,
            // both carrying the new config.
            cancellationToken.ThrowIfCancellationRequested();
            if (newFilesScanConfig.IsEnabled != null)
            {
                var newFilesScanAction = newFilesScanConfig.IsEnabled.Value
                    ? Models.RtpScanLog.RtpScanAction.Enabled
                    : Models.RtpScanLog.RtpScanAction.Disabled;

                await _storageLogService.LogRtpScan(result.NewFilesScanConfig.Item2,
                    newFilesScanAction,
                    result.Storage,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }

            if (newFilesScanConfig.NewFilesHandlingType != null)
            {
                await _storageLogService.LogRtpScan(result.NewFilesScanConfig.Item2,
                    Models.RtpScanLog.RtpScanAction.Changed,
                    result.Storage,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Mirrors the new-files logic. A toggled DeepCDR status gives Enabled or Disabled, a
        /// changed option gives Changed, and both can be written for one update.
        /// </summary>
        private async Task LogDeepCdrAudit(UpdateScanConfigDto result,
            DeepCdrAuditConfig deepCdrAuditConfig,
            Models.User user,
            CancellationToken cancellationToken)
        {
            if (deepCdrAuditConfig.IsDeepCdrEnabled != null)
            {
                var deepCdrAction = deepCdrAuditConfig.IsDeepCdrEnabled.Value
                    ? Models.DeepCdrRemediationLog.DeepCdrAction.Enabled
                    : Models.DeepCdrRemediationLog.DeepCdrAction.Disabled;

                await _storageLogService.LogDeepCdr(result.ModifiedPostActionsScanConfig.DeepCdrConfig,
                    deepCdrAction,
                    result.Storage,
                    user,
                    cancellationToken).ConfigureAwait(false);

            }

            if (deepCdrAuditConfig.NewDeepCdrOption != null)
            {
                await _storageLogService.LogDeepCdr(result.ModifiedPostActionsScanConfig.DeepCdrConfig,
                    Models.DeepCdrRemediationLog.DeepCdrAction.Changed,
                    result.Storage,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes entries per category in a fixed order: Sanitized, Allowed, Blocked, then the four
        /// blocked-file flags. For Sanitized and Allowed, a toggled flag wins. Otherwise a
        /// non-blank new destination gives a storage-changed entry, so each category writes at most
        /// one entry.
        /// </summary>
        private async Task LogMoveDeleteAudit(UpdateScanConfigDto result,
            Models.User user,
            MoveDeleteAuditConfig moveDeleteAuditConfig,
            CancellationToken cancellationToken)
        {
            if (moveDeleteAuditConfig.IsSanitizedFilesRemediationEnabled != null)
            {
                var action = moveDeleteAuditConfig.IsSanitizedFilesRemediationEnabled.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.SanitizedFilesRemediationEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.SanitizedFilesRemediationDisabled;

                // The destination name goes with the entry only when remediation was enabled; a
                // disable entry carries null.
                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, moveDeleteAuditConfig.IsSanitizedFilesRemediationEnabled.Value ? moveDeleteAuditConfig.StorageWhereToMoveSanitizedFiles : null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }
            else if (!moveDeleteAuditConfig.IsSanitizedFilesRemediationEnabled.HasValue && !moveDeleteAuditConfig.StorageWhereToMoveSanitizedFiles.IsNullOrWhiteSpace())
            {
                // Enabled flag unchanged but a new destination name reported: records only the
                // destination change.
                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    Models.MoveDeleteLog.MoveDeleteAction.StorageToMoveSanitizedFilesChanged,
                    result.Storage, moveDeleteAuditConfig.StorageWhereToMoveSanitizedFiles,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }

            if (moveDeleteAuditConfig.IsAllowedFilesRemediationEnabled != null)
            {
                var action = moveDeleteAuditConfig.IsAllowedFilesRemediationEnabled.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.AllowedFilesRemediationEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.AllowedFilesRemediationDisabled;

                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, moveDeleteAuditConfig.IsAllowedFilesRemediationEnabled.Value ? moveDeleteAuditConfig.StorageWhereToMoveAllowedFiles : null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }
            else if (!moveDeleteAuditConfig.IsAllowedFilesRemediationEnabled.HasValue && !moveDeleteAuditConfig.StorageWhereToMoveAllowedFiles.IsNullOrWhiteSpace())
            {
                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    Models.MoveDeleteLog.MoveDeleteAction.StorageToMoveAllowedFilesChanged,
                    result.Storage, moveDeleteAuditConfig.StorageWhereToMoveAllowedFiles,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }

            if (moveDeleteAuditConfig.IsBlockedFilesRemediationEnabled != null)
            {
                var action = moveDeleteAuditConfig.IsBlockedFilesRemediationEnabled.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.BlockedFilesRemediationEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.BlockedFilesRemediationDisabled;

                // Unlike Sanitized and Allowed, the blocked entry carries the destination name for
                // both enable and disable.
                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, moveDeleteAuditConfig.StorageWhereToMoveBlockedFiles,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }

            // With the blocked flag unchanged, a changed option is logged first and takes
            // precedence over a destination change.
            if (!moveDeleteAuditConfig.IsBlockedFilesRemediationEnabled.HasValue)
            {
                if(moveDeleteAuditConfig.NewMoveDeleteOptionForBlockedFiles != null)
                {
                    await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                        Models.MoveDeleteLog.MoveDeleteAction.BlockedFilesRemediationOptionChanged, result.Storage, moveDeleteAuditConfig.StorageWhereToMoveBlockedFiles,
                        user,
                        cancellationToken).ConfigureAwait(false);
                }
            }

            // A destination change is logged only when the option is unchanged. Example: option
            // null and new name "X" gives StorageToMoveBlockedFilesChanged. Option changed and
            // name "X" gives only BlockedFilesRemediationOptionChanged.
            if (!moveDeleteAuditConfig.IsBlockedFilesRemediationEnabled.HasValue)
            {
                if (moveDeleteAuditConfig.NewMoveDeleteOptionForBlockedFiles == null &&
                    !moveDeleteAuditConfig.StorageWhereToMoveBlockedFiles.IsNullOrWhiteSpace())
                {
                    await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                        Models.MoveDeleteLog.MoveDeleteAction.StorageToMoveBlockedFilesChanged, result.Storage,
                        moveDeleteAuditConfig.StorageWhereToMoveBlockedFiles,
                        user,
                        cancellationToken).ConfigureAwait(false);
                }
            }

            // Each of the four remaining flags is independent. A non-null value writes Enabled or
            // Disabled with no destination, so one update can produce up to four such entries.
            if (moveDeleteAuditConfig.ShouldTreatFilesWithSensitiveDataAsBlocked != null)
            {
                var action = moveDeleteAuditConfig.ShouldTreatFilesWithSensitiveDataAsBlocked.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedDisabled;

                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }

            if (moveDeleteAuditConfig.ShouldTreatFilesWithVulnerabilitiesAsBlocked != null)
            {
                var action = moveDeleteAuditConfig.ShouldTreatFilesWithVulnerabilitiesAsBlocked.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedDisabled;

                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }


            if (moveDeleteAuditConfig.StrictBlockFileStrategy != null)
            {
                var action = moveDeleteAuditConfig.StrictBlockFileStrategy.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.StrictBlockFilesStrategyEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.StrictBlockFilesStrategyDisabled;

                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }


            if (moveDeleteAuditConfig.ConfigurableBlockFileStrategy != null)
            {
                var action = moveDeleteAuditConfig.ConfigurableBlockFileStrategy.Value
                    ? Models.MoveDeleteLog.MoveDeleteAction.ConfigurableBlockFilesStrategyEnabled
                    : Models.MoveDeleteLog.MoveDeleteAction.ConfigurableBlockFilesStrategyDisabled;

                await _storageLogService.LogMoveDelete(result.ModifiedPostActionsScanConfig.MoveDeleteRemediationConfig,
                    action, result.Storage, null,
                    user,
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
