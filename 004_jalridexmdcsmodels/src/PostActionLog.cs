/*
 * Builds audit entries for post actions applied automatically to a scanned file, attributed to
 * AuditLog.System rather than to a user. For Deep CDR and blocked-file remediation, the log type
 * and success text depend on the storage's scan configuration, read at the moment the entry is
 * built. Success text is a shared prefix from GetTextForAction plus an action-specific sentence.
 * Failure text is a single sentence that names the file by Name. GetLogType,
 * GetSuccessfulLogDetails and GetTextForAction each switch on PostActionType, so a new post action
 * needs an arm in all three.
 */
using System;
using System.Text;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    /// <summary>
    /// Lets the MongoDB driver deserialize stored documents that contain fields this class lacks,
    /// instead of throwing on them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public sealed class PostActionLog : AuditLog
    {
        /// <summary>
        /// GetLogType runs at every level, so an unhandled handling type in the storage config
        /// throws even when a failure is being logged. GetSuccessfulLogDetails runs only for
        /// non-Error levels.
        /// </summary>
        public static PostActionLog CreateLog(FileBase file, Storage storage, Scan scan, PostActionType postAction, AuditLogLevel logLevel) =>
            new()
            {
                UserName = AuditLog.System,
                UserId = AuditLog.System,
                Category = CategoryType.PostActions,
                LogAuditLogLevel = logLevel,
                LogType = GetLogType(postAction, storage),
                Details = logLevel != AuditLogLevel.Error
                    ? GetSuccessfulLogDetails(postAction, file, storage, scan)
                    : $"{GetTextForAction(postAction)} failed for {file.Name} from {storage.GetAuditLogInfo()} by {scan.GetAuditLogInfo()}.",
                TimeStamp = DateTime.UtcNow
            };

        /// <summary>
        /// Deep CDR splits into three types by what happened to the original file, and blocked
        /// remediation into two by move or delete. Tagging, sanitized remediation and allowed
        /// remediation each map directly to one type. Reading these settings requires the whole
        /// ScanConfig chain on storage to be present.
        /// </summary>
        private static LogType GetLogType(PostActionType postActionType, Storage storage) =>
            postActionType switch
                {
                    PostActionType.FileTagging => LogType.FileTagged,
                    PostActionType.DeepCdr => storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig
                            .DeepCdrOriginalFileHandlingType switch
                        {
                            DeepCdrOriginalFileHandlingType.Keep => LogType.FileSanitizedKeptOriginal,
                            DeepCdrOriginalFileHandlingType.Encrypt => LogType.FileSanitizedEncryptedOriginal,
                            DeepCdrOriginalFileHandlingType.Delete => LogType.FileSanitizedDeletedOriginal,
                            _ => throw new ArgumentOutOfRangeException(nameof(DeepCdrOriginalFileHandlingType))
                        },
                    PostActionType.BlockedFileRemediation => storage.ScanConfig.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType switch
                        {
                            MoveDeleteRemediationHandlingType.Delete => LogType.BlockedFileDeleted,
                            MoveDeleteRemediationHandlingType.Move => LogType.BlockedFileMoved,
                            _ => throw new ArgumentOutOfRangeException("BlockedFileHandlingType")
                        },
                    PostActionType.SanitizedFileRemediation => LogType.SanitizedFileMoved,
                    PostActionType.AllowedFileRemediation => LogType.AllowedFileMoved,
                    _ => throw new ArgumentOutOfRangeException(nameof(postActionType))
                };
        
        private static string GetSuccessfulLogDetails(PostActionType postActionType, FileBase file, Storage storage, Scan scan)
        {
            var logDetails = new StringBuilder(
                $"{GetTextForAction(postActionType)} applied to {file.GetLogInfo()} from storage {storage.GetAuditLogInfo()} by {scan.GetAuditLogInfo()}. ");
            switch (postActionType)
            {
                // Tagging adds no sentence, so its text ends with the trailing space of the
                // prefix.
                case PostActionType.FileTagging:
                    return logDetails.ToString();
                case PostActionType.DeepCdr:
                    // Reads the same setting GetLogType used, so the sentence agrees with the
                    // FileSanitized log type chosen for this entry.
                    switch (storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig
                            .DeepCdrOriginalFileHandlingType)
                    {
                        case DeepCdrOriginalFileHandlingType.Keep:
                            logDetails.Append("The original file was kept.");
                            break;
                        case DeepCdrOriginalFileHandlingType.Encrypt:
                            logDetails.Append("The original file was encrypted.");
                            break;
                        case DeepCdrOriginalFileHandlingType.Delete:
                            logDetails.Append("The original file was deleted.");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    return logDetails.ToString();
                case PostActionType.BlockedFileRemediation:
                    // Reads the same handling type GetLogType used, so "deleted" pairs with
                    // BlockedFileDeleted and "moved" with BlockedFileMoved.
                    switch (storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.BlockedFileHandlingType)
                    {
                        case MoveDeleteRemediationHandlingType.Delete:
                            logDetails.Append("The blocked file was deleted.");
                            break;
                        case MoveDeleteRemediationHandlingType.Move:
                            logDetails.Append("The blocked file was moved.");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    return logDetails.ToString();
                    // Sanitized and allowed remediation read no config here and always report a
                    // move, matching their single Moved log types.
                    case PostActionType.SanitizedFileRemediation:
                        logDetails.Append("The sanitized file was moved.");
                        return logDetails.ToString();
                    case PostActionType.AllowedFileRemediation:
                        logDetails.Append("The allowed file was moved.");
                        return logDetails.ToString();
                default:
                    throw new ArgumentOutOfRangeException(nameof(postActionType), postActionType, null);
            }
        }
        
        /// <summary>
        /// All three remediation kinds share the label "File remediation", so the failure text does
        /// not say which kind failed. Only the LogType tells them apart.
        /// </summary>
        private static string GetTextForAction(PostActionType postActionType) =>
            postActionType switch
            {
                PostActionType.FileTagging => "Tagging",
                PostActionType.DeepCdr => "Deep CDR",
                PostActionType.BlockedFileRemediation => "File remediation",
                PostActionType.SanitizedFileRemediation => "File remediation",
                PostActionType.AllowedFileRemediation => "File remediation",
                _ => throw new ArgumentOutOfRangeException(nameof(postActionType))
            };
    }
}
