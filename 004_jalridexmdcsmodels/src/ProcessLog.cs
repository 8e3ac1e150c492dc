/*
 * Builds audit entries for scan processing events on a storage. Each entry is attributed to the
 * system user and stamped with the current UTC time. The action type picks both the log type and
 * the wording of the details text.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models {
    /// <summary>
    /// Stored fields with no matching property are skipped on deserialization rather than failing.
    /// </summary>
    [BsonIgnoreExtraElements]
    public sealed class ProcessLog : AuditLog
    {
        public static ProcessLog CreateLog(Storage storage, Scan scan, ProcessActionType processActionType, AuditLogLevel logLevel, Exception ex = null)
        {
            // The Error level gives a failure message with the exception text, or empty text when
            // ex is null. Any other level gives a status sentence with the lowercased action, such
            // as "Process … completed for storage …".
            ProcessLog log = new ProcessLog
            {
                UserId = System,
                UserName = System,
                Category = CategoryType.Processes,
                LogType = GetLogType(processActionType),
                LogAuditLogLevel = logLevel,
                Details = (logLevel == AuditLogLevel.Error) ? $"{processActionType} process {scan.GetAuditLogInfo()} for storage {storage.GetAuditLogInfo()} failed with exception: {ex?.Message ?? string.Empty}" : $"Process {scan.GetAuditLogInfo()} {processActionType.ToString().ToLower()} for storage {storage.GetAuditLogInfo()}.",

                TimeStamp = DateTime.UtcNow
            };

            return log;
        }

        private static LogType GetLogType(ProcessActionType processActionType)
        {
            // An action value with no mapping throws ArgumentOutOfRangeException, so CreateLog
            // fails instead of returning a log.
            return processActionType switch
            {
                ProcessActionType.Started => LogType.ProcessStarted,
                ProcessActionType.Completed => LogType.ProcessCompleted,
                ProcessActionType.Failed => LogType.ProcessFailed,
                ProcessActionType.Cancelled => LogType.ProcessCancelled,
                _ => throw new ArgumentOutOfRangeException(nameof(processActionType), processActionType, null)
            };
        }
    }
}
