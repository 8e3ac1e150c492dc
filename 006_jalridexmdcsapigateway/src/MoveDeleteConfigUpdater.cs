/*
 * Merges a move/delete remediation edit into a storage's stored config. Nullable edit fields keep
 * the stored value when absent, then each verdict's remediation (blocked, sanitized, allowed) is
 * updated in turn by one shared helper. A move destination is checked against the source id,
 * looked up through the storage provider, and rejected when that destination's config for the same
 * verdict moves files back to the source. Failures surface as exceptions carrying a result type
 * and localization key. The config is changed in place, so verdicts handled before a throw keep
 * their changes on the passed object.
 */
using System;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using ResultType = jalridex.mdcs.api.gateway.UpdateScanConfigDto.MoveDeleteRemediationResultType;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Applies a move/delete edit per verdict. A move destination must be another stored storage,
    /// and one that does not move the same verdict's files back into the source storage.
    /// </summary>
    internal sealed class MoveDeleteConfigUpdater : IMoveDeleteConfigUpdater
    {
        /// <summary>
        /// Used only to load the destination storage when checking a move target.
        /// </summary>
        private readonly IStorageProvider _storageProvider;

        public MoveDeleteConfigUpdater(IStorageProvider storageProvider)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        }

        /// <summary>
        /// Returns the same object it was given, after editing it, or a fresh config when it was
        /// given null; configParams is dereferenced without a null check.
        /// </summary>
        public async Task<MoveDeleteRemediationConfig> UpdateMoveDeleteRemediationConfig(MoveDeleteRemediationConfig moveDeleteRemediationConfig,
            MoveDeleteRemediationConfigDto moveDeleteRemediationConfigParams, string sourceStorageId)
        {
            // A fresh config is used when none is stored yet, so the nested blocking and
            // remediation objects it reads below must exist on a new instance.
            var config = moveDeleteRemediationConfig ?? new MoveDeleteRemediationConfig();
            var configParams = moveDeleteRemediationConfigParams;
            // Each `??` keeps the stored value when the edit omits the field, e.g.
            // ShouldTreatFilesWithSensitiveDataAsBlocked null leaves true as true.
            config.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked =
                configParams.ShouldTreatFilesWithSensitiveDataAsBlocked ?? config.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked;
            config.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked =
                configParams.ShouldTreatFilesWithVulnerabilitiesAsBlocked ?? config.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked;
            config.BlockingStrategy = configParams.BlockingStrategy ?? config.BlockingStrategy;
            config.BlockedFileRemediationConfig.BlockedFileHandlingType =
                configParams.BlockedFileHandlingType ?? config.BlockedFileRemediationConfig.BlockedFileHandlingType;

            // Verdicts run in this fixed order; if the sanitized destination throws, the blocked
            // verdict's changes are already applied to config.
            await UpdateRemediationConfig(config.BlockedFileRemediationConfig, configParams.BlockedFileRemediationConfigurationStatus,
                configParams.BlockedFileStorageConfig, sourceStorageId, c => c.BlockedFileRemediationConfig,
                ResultType.FailedCircularMoveRemediationForBlockedFiles, UiLocalizationKey.PostActions.UpdateStorageFailedCircularMoveRemediationForBlockedFiles).ConfigureAwait(false);
            await UpdateRemediationConfig(config.SanitizedFileRemediationConfig, configParams.SanitizedFileRemediationConfigurationStatus,
                configParams.SanitizedFileStorageConfig, sourceStorageId, c => c.SanitizedFileRemediationConfig,
                ResultType.FailedCircularMoveRemediationForSanitizedFiles, UiLocalizationKey.PostActions.UpdateStorageFailedCircularMoveRemediationForSanitizedFiles).ConfigureAwait(false);
            await UpdateRemediationConfig(config.AllowedFileRemediationConfig, configParams.AllowedFileRemediationConfigurationStatus,
                configParams.AllowedFileStorageConfig, sourceStorageId, c => c.AllowedFileRemediationConfig,
                ResultType.FailedCircularMoveRemediationForAllowedFiles, UiLocalizationKey.PostActions.UpdateStorageFailedCircularMoveRemediationForAllowedFiles).ConfigureAwait(false);
            return config;
        }

        /// <summary>
        /// Status None leaves the enabled flag as it is; a destination without a storage id leaves
        /// the stored destination unchanged.
        /// </summary>
        private async Task UpdateRemediationConfig(RemediationConfig remediationConfig, ConfigurationStatus status,
            MoveRemediationStorageConfigDto? destination, string sourceStorageId, Func<MoveDeleteRemediationConfig, RemediationConfig> sameVerdict,
            ResultType circularResult, string circularKey)
        {
            // The enabled flag is set before any destination check, so a later throw still leaves
            // IsEnabled changed on the object.
            if (status != ConfigurationStatus.None)
            {
                remediationConfig.IsEnabled = status == ConfigurationStatus.Enabled;
            }

            // A missing or blank destination id still lets the status change above take effect;
            // only the move target is skipped.
            if (destination == null || destination.StorageId.IsNullOrWhiteSpace())
            {
                return;
            }

            // Compares ids with exact string equality; moving into the source storage throws
            // FailedSameLocation before any lookup.
            if (destination.StorageId == sourceStorageId)
            {
                throw new FailedToUpdateMoveDestinationStorageException
                {
                    MoveDeleteRemediationResult = ResultType.FailedSameLocation,
                    MessageKey = UiLocalizationKey.PostActions.UpdateDestinationStorageFailedCanNotMoveFilesToSameLocation,
                    Message = "Unable to update the destination storage. Files can not be moved to the same location"
                };
            }

            // A null result from GetById becomes FailedStorageNotFound, so a stale or mistyped id
            // never reaches the circular check.
            var destinationStorage = await _storageProvider.GetById(destination.StorageId).ConfigureAwait(false)
                                     ?? throw new FailedToUpdateMoveDestinationStorageException
                                     {
                                         MoveDeleteRemediationResult = ResultType.FailedStorageNotFound,
                                         MessageKey = UiLocalizationKey.PostActions.UpdateStorageFailedDestinationStorageNotFound,
                                         Message = "Unable to update the storage. The destination storage could not be found"
                                     };

            // Any missing level in the destination's scan config chain yields null, meaning the
            // destination has no move rule to conflict with.
            var destinationRemediation = destinationStorage.ScanConfig?.PostActionsScanConfig?.MoveDeleteRemediationConfig;
            // sameVerdict picks the destination's config for the verdict being edited, so only a
            // one-hop loop is caught: source s1 moving blocked files to s2 fails only if s2's
            // blocked remediation is enabled and moves to s1; a disabled one, or one for another
            // verdict, passes.
            if (destinationRemediation != null && sameVerdict(destinationRemediation) is { IsEnabled: true } backwards &&
                backwards.MoveRemediationStorageConfig?.StorageId == sourceStorageId)
            {
                throw new CircularDependencyOnMovePostActionConfigurationException
                {
                    MoveDeleteRemediationResult = circularResult,
                    MessageKey = circularKey,
                    Message = "Unable to update the storage. The move destination moves these files back to this storage"
                };
            }

            // A new object replaces the stored destination outright, so fields not in the edit are
            // not carried over from the old one.
            remediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig
            {
                StorageId = destination.StorageId,
                UserId = destination.UserId,
                LocationId = destination.LocationId,
                KeepFolderStructure = destination.KeepFolderStructure
            };
        }
    }
}
