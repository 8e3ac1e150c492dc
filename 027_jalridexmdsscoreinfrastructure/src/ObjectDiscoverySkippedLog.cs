using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    /// <summary>
    /// Shares the FileDiscoveryFailed log type and message with the failed-discovery log; only the
    /// default level, Warn, differs.
    /// </summary>
    public sealed class ObjectDiscoverySkippedLog : LogMessageDto {
        /// <summary>
        ///     Creates a log indicating that the discovery of a specific file within the storage was skipped.
        ///     The log contains detailed information about the storage, scan, and the file that could not be discovered.
        ///     It also logs the reason if provided.
        /// </summary>
        /// <param name="storage">The storage from which the file object was attempted to be discovered.</param>
        /// <param name="scan">The scan that attempted to discover the file.</param>
        /// <param name="objectId">The unique identifier of the file that could not be discovered.</param>
        /// <param name="objectPath">The file path of the file that could not be discovered from the storage.</param>
        /// <param name="failedReason">An optional description of why the object discovery was skipped.</param>
        /// <param name="auditLogLevel">The audit log level for this log; defaults to <see cref="AuditLogLevel.Warn" />.</param>
        /// <returns>An instance of <see cref="ObjectDiscoverySkippedLog" /> containing detailed metadata about the skipped file discovery.</returns>
        public static ObjectDiscoverySkippedLog CreateLog(NewStorage storage, ScanDto scan, string objectId, string objectPath, string failedReason, AuditLogLevel auditLogLevel = AuditLogLevel.Warn) {
            return new ObjectDiscoverySkippedLog {
                UserId = "System",
                UserName = "System",
                Category = CategoryType.ScanActivities,
                LogType = LogType.FileDiscoveryFailed,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = "Unable to discover file with ID {ObjectId} with path {objectPath} from storage " + storage.GetLogInfo().Template + " by scan " + scan.GetLogInfo().Template + GetRealTimeScanConfigHandlingType(scan) + ". Reason: {FailureReason}",
                    Tokens = scan.ScanType != ScanType.RealTime
                        ? [
                            objectId, objectPath,
                            ..storage.GetLogInfo().DataObjects,
                            ..scan.GetLogInfo().DataObjects,
                            failedReason,
                        ]
                        : [
                            objectId, objectPath,
                            ..storage.GetLogInfo().DataObjects,
                            ..scan.GetLogInfo().DataObjects,
                            scan.ScanConfigDto.RealTimeScanConfig?.HandlingType.ToString() ?? string.Empty, failedReason,
                        ],
                },
            };
        }

        /// <summary>
        /// Adds {HandlingType} only for real-time scans, matching the extra token in the real-time
        /// branch.
        /// </summary>
        private static string GetRealTimeScanConfigHandlingType(ScanDto scan) {
            if (scan.ScanType != ScanType.RealTime) {
                return string.Empty;
            }

            return " (Discovery mode: {HandlingType})";
        }
    }
}
