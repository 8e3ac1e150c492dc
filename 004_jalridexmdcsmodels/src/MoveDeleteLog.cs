/*
 * Builds audit log entries that record changes a user made to the move/delete remediation settings
 * of a storage. CreateLog is the single public entry point. It stamps the user identity, the
 * PostActions category and the current UTC time, then maps the action once to a LogType and once
 * to a details sentence. Both mappings switch on the same MoveDeleteAction, so a new action needs
 * an arm in each, or creating its log throws ArgumentOutOfRangeException. The two blocked-file
 * actions that involve a handling option pass to helpers that read the option from the given
 * config and mention the destination only for moves.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class MoveDeleteLog : AuditLog
    {
        /// <summary>
        /// Each remediation kind has enable and disable events, plus destination or option changes.
        /// Several actions collapse into one LogType, so the exact action survives only in the
        /// details text.
        /// </summary>
        public enum MoveDeleteAction
        {
            SanitizedFilesRemediationEnabled,
            SanitizedFilesRemediationDisabled,
            /// <summary>
            /// The three destination-change actions, for sanitized, allowed and blocked files, put
            /// the new destination into the success text. Their Error texts name neither the user
            /// nor the storage.
            /// </summary>
            StorageToMoveSanitizedFilesChanged,
            AllowedFilesRemediationEnabled,
            AllowedFilesRemediationDisabled,
            StorageToMoveAllowedFilesChanged,
            BlockedFilesRemediationEnabled,
            BlockedFilesRemediationDisabled,
            /// <summary>
            /// Only this action and BlockedFilesRemediationEnabled read
            /// moveDeleteRemediationConfig. Every other action ignores that argument.
            /// </summary>
            BlockedFilesRemediationOptionChanged,
            StorageToMoveBlockedFilesChanged,
            TreatFilesWithSensitiveDataAsBlockedEnabled,
            TreatFilesWithSensitiveDataAsBlockedDisabled,
            TreatFilesWithVulnerabilitiesAsBlockedEnabled,
            TreatFilesWithVulnerabilitiesAsBlockedDisabled,
            StrictBlockFilesStrategyEnabled,
            StrictBlockFilesStrategyDisabled,
            ConfigurableBlockFilesStrategyEnabled,
            ConfigurableBlockFilesStrategyDisabled
        }

        /// <summary>
        /// These display labels are spliced into the detail sentences. The Error texts of the three
        /// destination-change actions spell their label out literally, so renaming a constant does
        /// not change those texts.
        /// </summary>
        private const string SanitizedFilesPostAction = "Sanitized Files Remediation";
        private const string AllowedFilesPostAction = "Allowed Files Remediation";
        private const string BlockedFilesPostAction = "Blocked Files Remediation";
        private const string FilesWithSensitiveData = "Treat Files With Sensitive Data As Blocked";
        private const string FilesWithVulnerabilities = "Treat Files With Vulnerabilities As Blocked";
        private const string StrictBlockFilesStrategy = "Strict blocked files strategy";
        private const string ConfigurableStrictBlockFilesStrategy = "Configurable blocked files strategy";

        /// <summary>
        /// user must be non-null, because Id and UserName are read straight from it. auditLogLevel
        /// is both stored on the entry and used to choose the wording: any level other than Error
        /// gives success wording. TimeStamp is the moment the entry is built, taken with
        /// DateTime.UtcNow.
        /// </summary>
        public static MoveDeleteLog CreateLog(MoveDeleteRemediationConfig moveDeleteRemediationConfig,
            MoveDeleteAction actionType, Storage storage, string storageToMoveFiles, User user,
            AuditLogLevel auditLogLevel) =>
            new()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = auditLogLevel,
                Category = CategoryType.PostActions,
                LogType = GetLogTypeBasedOnAction(actionType),
                Details = GetLogDetails(auditLogLevel, user, storage, moveDeleteRemediationConfig, actionType,
                    storageToMoveFiles),
                TimeStamp = DateTime.UtcNow
            };

        /// <summary>
        /// Maps the 18 actions onto 7 log types. Sanitized and allowed remediation get three
        /// actions each: enable, disable and destination change. Blocked remediation gets four,
        /// adding the option change. The remaining four toggles get two each. The discard arm is
        /// reached only by values outside the enum, such as an integer cast to MoveDeleteAction.
        /// </summary>
        private static LogType GetLogTypeBasedOnAction(MoveDeleteAction actionType) =>
            actionType switch
            {
                MoveDeleteAction.SanitizedFilesRemediationEnabled => LogType.SanitizedFilesRemediation,
                MoveDeleteAction.SanitizedFilesRemediationDisabled => LogType.SanitizedFilesRemediation,
                MoveDeleteAction.StorageToMoveSanitizedFilesChanged => LogType.SanitizedFilesRemediation,
                MoveDeleteAction.AllowedFilesRemediationEnabled => LogType.AllowedFilesRemediation,
                MoveDeleteAction.AllowedFilesRemediationDisabled => LogType.AllowedFilesRemediation,
                MoveDeleteAction.StorageToMoveAllowedFilesChanged => LogType.AllowedFilesRemediation,
                MoveDeleteAction.BlockedFilesRemediationEnabled => LogType.BlockedFilesRemediation,
                MoveDeleteAction.BlockedFilesRemediationDisabled => LogType.BlockedFilesRemediation,
                MoveDeleteAction.BlockedFilesRemediationOptionChanged => LogType.BlockedFilesRemediation,
                MoveDeleteAction.StorageToMoveBlockedFilesChanged => LogType.BlockedFilesRemediation,
                MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedEnabled => LogType
                    .TreatFilesWithSensitiveDataAsBlocked,
                MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedDisabled => LogType
                    .TreatFilesWithSensitiveDataAsBlocked,
                MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedEnabled => LogType
                    .TreatFilesWithVulnerabilitiesAsBlocked,
                MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedDisabled => LogType
                    .TreatFilesWithVulnerabilitiesAsBlocked,
                MoveDeleteAction.StrictBlockFilesStrategyEnabled => LogType.StrictBlockFilesStrategy,
                MoveDeleteAction.StrictBlockFilesStrategyDisabled => LogType.StrictBlockFilesStrategy,
                MoveDeleteAction.ConfigurableBlockFilesStrategyEnabled => LogType.ConfigurableBlockFilesStrategy,
                MoveDeleteAction.ConfigurableBlockFilesStrategyDisabled => LogType.ConfigurableBlockFilesStrategy,
                _ => throw new ArgumentOutOfRangeException(nameof(actionType))
            };

        /// <summary>
        /// Each arm picks a success or a failure sentence from auditLogLevel. For the sanitized and
        /// allowed enable and destination-change actions, the destination is appended by string
        /// concatenation, so a null storageToMoveFiles becomes an empty name instead of throwing.
        /// Example: SanitizedFilesRemediationEnabled at a non-Error level gives "Sanitized Files
        /// Remediation was enabled by &lt;nice name&gt; for storage &lt;storage info&gt;. Files
        /// will be moved to storage &lt;destination&gt;." Disable and toggle actions never use the
        /// destination. The blocked enable and option-change arms call helpers, so the handling
        /// option decides whether the destination appears.
        /// </summary>
        private static string GetLogDetails(AuditLogLevel auditLogLevel, User user, Storage storage,
            MoveDeleteRemediationConfig moveDeleteRemediationConfig, MoveDeleteAction actionType,
            string? storageToMoveFiles) =>
            actionType switch
            {
                MoveDeleteAction.SanitizedFilesRemediationEnabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{SanitizedFilesPostAction} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}." +
                      " Files will be moved to storage " + storageToMoveFiles + "."
                    : $"{SanitizedFilesPostAction} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.SanitizedFilesRemediationDisabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{SanitizedFilesPostAction} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{SanitizedFilesPostAction} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.StorageToMoveSanitizedFilesChanged => auditLogLevel != AuditLogLevel.Error
                    ? $"{SanitizedFilesPostAction} destination storage was changed by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}." +
                      " Files will be moved to storage " + storageToMoveFiles + "."
                    : $"Sanitized Files Remediation destination storage could not be changed.",
                MoveDeleteAction.AllowedFilesRemediationEnabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{AllowedFilesPostAction} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}." +
                      " Files will be moved to storage " + storageToMoveFiles + "."
                    : $"{AllowedFilesPostAction} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.AllowedFilesRemediationDisabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{AllowedFilesPostAction} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{AllowedFilesPostAction} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.StorageToMoveAllowedFilesChanged => auditLogLevel != AuditLogLevel.Error
                    ? $"{AllowedFilesPostAction} destination storage was changed by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}." +
                      " Files will be moved to storage " + storageToMoveFiles + "."
                    : $"Allowed Files Remediation destination storage could not be changed.",
                MoveDeleteAction.BlockedFilesRemediationEnabled => auditLogLevel != AuditLogLevel.Error
                    ? GetLogDetailsForBlockedFilesRemediationEnabled(user, storage, moveDeleteRemediationConfig,
                        storageToMoveFiles)
                    : $"{BlockedFilesPostAction} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.BlockedFilesRemediationDisabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{BlockedFilesPostAction} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{BlockedFilesPostAction} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.BlockedFilesRemediationOptionChanged => auditLogLevel != AuditLogLevel.Error
                    ? GetLogDetailsForBlockedFilesRemediationOptionChanged(user, storage, moveDeleteRemediationConfig,
                        storageToMoveFiles)
                    : $"{BlockedFilesPostAction} handling option could not be changed by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.StorageToMoveBlockedFilesChanged => auditLogLevel != AuditLogLevel.Error
                    ? $"{BlockedFilesPostAction} destination storage was changed by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}." +
                      " Files will be moved to storage " + storageToMoveFiles + "."
                    : $"Blocked Files Remediation destination storage could not be changed.",
                MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedEnabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{FilesWithSensitiveData} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{FilesWithSensitiveData} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.TreatFilesWithSensitiveDataAsBlockedDisabled =>
                    auditLogLevel != AuditLogLevel.Error
                        ? $"{FilesWithSensitiveData} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                        : $"{FilesWithSensitiveData} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedEnabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{FilesWithVulnerabilities} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{FilesWithVulnerabilities} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.TreatFilesWithVulnerabilitiesAsBlockedDisabled =>
                    auditLogLevel != AuditLogLevel.Error
                        ? $"{FilesWithVulnerabilities} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                        : $"{FilesWithVulnerabilities} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.StrictBlockFilesStrategyEnabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{StrictBlockFilesStrategy} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{StrictBlockFilesStrategy} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.StrictBlockFilesStrategyDisabled => auditLogLevel != AuditLogLevel.Error
                    ? $"{StrictBlockFilesStrategy} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                    : $"{StrictBlockFilesStrategy} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.ConfigurableBlockFilesStrategyEnabled =>
                    auditLogLevel != AuditLogLevel.Error
                        ? $"{ConfigurableStrictBlockFilesStrategy} was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                        : $"{ConfigurableStrictBlockFilesStrategy} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                MoveDeleteAction.ConfigurableBlockFilesStrategyDisabled =>
                    auditLogLevel != AuditLogLevel.Error
                        ? $"{ConfigurableStrictBlockFilesStrategy} was disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                        : $"{ConfigurableStrictBlockFilesStrategy} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
                _ => throw new ArgumentOutOfRangeException(nameof(actionType))
            };

        /// <summary>
        /// The handling type comes from the config argument, not from storage, so the caller must
        /// pass the config as it stands after the change. The destination sentence is added only
        /// when that type is Move and storageToMoveFiles is non-null. For Delete, or for Move
        /// without a destination, the text ends after the storage info.
        /// </summary>
        private static string GetLogDetailsForBlockedFilesRemediationEnabled(
            User user,
            Storage storage,
            MoveDeleteRemediationConfig moveDeleteRemediationConfig,
            string? storageToMoveFiles)
        {
            // Interpolating the enum writes the member name, e.g. "Blocked Files Remediation with
            // Move handling option was enabled by <nice name> for storage <storage info>."
            var details =
                $"{BlockedFilesPostAction} with {moveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType} handling option was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.";

            // Both checks are needed. A Delete option never mentions a destination even if one is
            // given, and a Move option with a null destination gets no "moved to" sentence.
            if (moveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType ==
                MoveDeleteRemediationHandlingType.Move && storageToMoveFiles is not null)
            {
                details += $" Files will be moved to storage {storageToMoveFiles}.";
            }

            return details;
        }

        /// <summary>
        /// Follows the same destination rule as the enable helper, but is worded as a change. Only
        /// the new option is named, because the previous one is not passed in.
        /// </summary>
        private static string GetLogDetailsForBlockedFilesRemediationOptionChanged(
            User user,
            Storage storage,
            MoveDeleteRemediationConfig moveDeleteRemediationConfig,
            string? storageToMoveFiles)
        {
            var details =
                $"{BlockedFilesPostAction} handling option was changed to {moveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType} by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.";

            // Example: switching to Delete while a destination string is still supplied yields
            // only the first sentence, ending with the storage info.
            if (moveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType ==
                MoveDeleteRemediationHandlingType.Move && storageToMoveFiles is not null)
            {
                details += $" Files will be moved to storage {storageToMoveFiles}.";
            }

            return details;
        }
    }
}
