using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class ObjectDiscoveryFailedLog : LogMessageDto {
        /// <summary>
        ///     Creates a log indicating that the discovery of a specific file within the storage has failed.
        ///     The log contains detailed information about the storage, scan, and the file that could not be discovered.
        ///     It also logs the reason for the failure if provided.
        /// </summary>
        /// <param name="storage">The storage from which the file object was attempted to be discovered.</param>
        /// <param name="scan">The scan that attempted to discover the file.</param>
        /// <param name="objectId">The unique identifier of the file that failed to be discovered.</param>
        /// <param name="objectPath">The file path of the file that failed to be discovered from the storage.</param>
        /// <param name="failedReason">An optional description of why the object discovery failed.</param>
        /// <param name="auditLogLevel">The audit log level for this log; defaults to <see cref="AuditLogLevel.Error" />.</param>
        /// <returns>An instance of <see cref="ObjectDiscoveryFailedLog" /> containing detailed metadata about the file discovery failure.</returns>
        public static ObjectDiscoveryFailedLog CreateLog(NewStorage storage, ScanDto scan, string objectId, string objectPath, string failedReason, AuditLogLevel auditLogLevel = AuditLogLevel.Error) {
            // Discovery entries are raised by the system, so user id and name are the fixed value
            // "System".
            return new ObjectDiscoveryFailedLog {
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
        /// Returns the extra placeholder only for real-time scans, which must be matched by the
        /// extra token above.
        /// </summary>
        private static string GetRealTimeScanConfigHandlingType(ScanDto scan) {
            if (scan.ScanType != ScanType.RealTime) {
                return string.Empty;
            }

            return " (Discovery mode: {HandlingType})";
        }
    }
}
