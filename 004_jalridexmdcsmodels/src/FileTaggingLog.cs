/*
 * Produces audit entries for changes to a storage's file tagging settings. Both CreateLog
 * overloads go through InitializeFileTaggingLog. It takes the user from the given User, sets Error
 * unless the result is Success, and asks GetDetails for the sentence. The tag type used by
 * tag-specific messages is held in a static property shared by all callers. The overload without a
 * tag type therefore reuses whatever the last call to the other overload stored.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class FileTaggingLog : AuditLog
    {
        private const string FileTagging = "File Tagging";

        /// <summary>
        /// Because it is static, one value serves every log built in the process.
        /// GetDisplayNameBasedOnFileTagType and GetDetails read it instead of taking a parameter.
        /// </summary>
        private static FileTagType FileTagType { get; set; }

        public enum UpdateScanConfigLogResult
        {
            Success,
            FailedStorageNotFound,
            FailedToUpdateStorage,
            FailedAtLeastOneTagShouldBeEnabled,
            FailedDuplicateKeys
        }

        public enum FileTaggingAction
        {
            Enabled,
            Disabled,
            TagStatusChanged,
            TagKeyChanged,
            TagValuesChanged,
            UpdateFailed
        }

        /// <summary>
        /// Leaves FileTagType as it is. This suits Enabled, Disabled and UpdateFailed, whose
        /// sentences use neither the tag name nor the tag.
        /// </summary>
        public static FileTaggingLog CreateLog(FileTaggingConfig fileTaggingConfig, UpdateScanConfigLogResult result, FileTaggingAction action, Storage storage, User user)
        {
            return InitializeFileTaggingLog(fileTaggingConfig, result, action, storage, user);
        }

        public static FileTaggingLog CreateLog(FileTaggingConfig fileTaggingConfig, UpdateScanConfigLogResult result, FileTaggingAction action, Storage storage, User user, FileTagType fileTagType)
        {
            // Must be written before the log is built, because GetDetails reads the property; the
            // value stays set for later calls.
            FileTagType = fileTagType;
            return InitializeFileTaggingLog(fileTaggingConfig, result, action, storage, user);
        }

        private static FileTaggingLog InitializeFileTaggingLog(FileTaggingConfig fileTaggingConfig, UpdateScanConfigLogResult result, FileTaggingAction action, Storage storage, User user)
        {
            return new FileTaggingLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = result == UpdateScanConfigLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
                Category = CategoryType.PostActions,
                LogType = LogType.FileTagging,
                Details = GetDetails(fileTaggingConfig, result, action, storage, user),
                TimeStamp = DateTime.UtcNow
            };
        }

        private static string GetDetails(FileTaggingConfig fileTaggingConfig, UpdateScanConfigLogResult result, FileTaggingAction action,Storage storage, User user)
        {
            // The null-conditional lets storage be null, and the sentence then ends with "for
            // storage ." and no name.
            var actionExecutedBy = $"by {user.GetNiceName()} for storage {storage?.Name}";

            var tagDisplayName = GetDisplayNameBasedOnFileTagType();
            // The tag is looked up before the action is checked. So fileTaggingConfig must not be
            // null even for Enabled, Disabled or UpdateFailed, which never use the tag.
            var fileTag = fileTaggingConfig.GetFileTag(FileTagType);

            // UpdateFailed ignores the action wording and reports the specific result instead.
            // Other actions pick a success or failure sentence, and an unlisted action leaves
            // Details empty. Example: TagKeyChanged with Success and FileTagType
            // MetaDefenderFileId gives "File ID tag key was changed to <custom name> by ...".
            return action == FileTaggingAction.UpdateFailed
                ? BuildMessageWhenEditSettingsFailed(result, user, storage)
                : action switch
                {
                    FileTaggingAction.Enabled => result == UpdateScanConfigLogResult.Success
                        ? $"{FileTagging} was enabled {actionExecutedBy}."
                        : $"{FileTagging} could not be enabled {actionExecutedBy}.",
                    FileTaggingAction.Disabled => result == UpdateScanConfigLogResult.Success
                        ? $"{FileTagging} was disabled {actionExecutedBy}."
                        : $"{FileTagging} could not be disabled {actionExecutedBy}.",
                    FileTaggingAction.TagStatusChanged => result == UpdateScanConfigLogResult.Success
                        ? $"{tagDisplayName} status was changed {actionExecutedBy}. From now on, {GetTagStatusChangedDetails(fileTag)}."
                        : $"{tagDisplayName} status could not be changed {actionExecutedBy}.",
                    FileTaggingAction.TagKeyChanged => result == UpdateScanConfigLogResult.Success
                        ? $"{tagDisplayName} key was changed to {fileTag.FileTagKey.CustomName} {actionExecutedBy}."
                        : $"{tagDisplayName} key could not be changed {actionExecutedBy}.",
                    FileTaggingAction.TagValuesChanged => result == UpdateScanConfigLogResult.Success
                        ? $"{tagDisplayName} values were changed {actionExecutedBy}."
                        : $"{tagDisplayName} values could no be changed {actionExecutedBy}.",
                    _ => string.Empty,
                };
        }

        private static string GetDisplayNameBasedOnFileTagType()
        {
            // Any tag type other than the three listed gives an empty name, so the sentence then
            // begins with a blank before "status", "key" or "values".
            return FileTagType switch
            {
                FileTagType.MetaDefenderResult => "Scan result tag",
                FileTagType.MetaDefenderFileId => "File ID tag",
                FileTagType.MetaDefenderAnalysisTimestamp => "Analysis timestamp tag",
                _ => string.Empty,
            };
        }

        private static string GetTagStatusChangedDetails(FileTag fileTag)
        {
            // Reads the tag's state after the change, so the sentence describes the behaviour from
            // now on.
            return fileTag.IsEnabled ? "this tag will be applied" : "this tag will not be applied";
        }

        private static string BuildMessageWhenEditSettingsFailed(UpdateScanConfigLogResult result, User user, Storage storage)
        {
            var message = $"{FileTagging} could not be updated by {user.GetNiceName()}";
            // FailedAtLeastOneTagShouldBeEnabled and FailedDuplicateKeys read storage.Name with no
            // null check, so those results need a storage. FailedStorageNotFound and every other
            // result use only the user.
            return result switch
            {
                UpdateScanConfigLogResult.FailedStorageNotFound => message + ". Storage was not found.",
                UpdateScanConfigLogResult.FailedAtLeastOneTagShouldBeEnabled => message + $" for storage {storage.Name}. At least one tag should be enabled.",
                UpdateScanConfigLogResult.FailedDuplicateKeys => message + $" for storage {storage.Name}. One or more tags have the same key",
                _ => message + ".",
            };
        }
    }
}
