using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class ObjectScannedLog : LogMessageDto {
        /// <summary>
        ///     Creates an audit log entry when a file is scanned by a scan operation in a storage.
        /// </summary>
        /// <param name="storage">The storage location of the scanned file.</param>
        /// <param name="scan">The scan instance that performed the scan process.</param>
        /// <param name="file">The scanned file that has been processed.</param>
        /// <param name="workflow">A string representing the scan configuration which the log will save.</param>
        /// <param name="auditLogLevel">The scan audit log level of the log entry <see cref="AuditLogLevel" />.</param>
        /// <returns>An <see cref="ObjectScannedLog" /> object representing the audit log entry for the scanned file.</returns>
        public static ObjectScannedLog CreateLog(NewStorage storage, ScanDto scan, FileDto file, string workflow, AuditLogLevel auditLogLevel) {
            return CreateLogInternal(storage, scan, file, workflow, auditLogLevel);
        }

        private static ObjectScannedLog CreateLogInternal(NewStorage storage, ScanDto scan, FileDto file, string workflow, AuditLogLevel auditLogLevel) {
            var (fileDetails, fileLabel) = file.GetLogInfoWithLabel();
            var storageLogInfo = storage.GetLogInfo();
            var scanLogInfo = scan.GetLogInfo();

            // Files flagged SkippedScan are reported as scanned with identity.
            var scanMessage = file.SkippedScan ? "scanned with identity" : "scanned";
            // Any level except Error uses the success wording with a {Workflow} placeholder; Error
            // drops it and lowercases the label.
            var message = auditLogLevel != AuditLogLevel.Error
                ? fileLabel + " " + fileDetails.Template + " from storage " + storageLogInfo.Template + " was successfully " + scanMessage + " by scan " + scanLogInfo.Template + " with the following configuration {Workflow}."
                : "Unable to scan " + fileLabel.ToLowerInvariant() + " " + fileDetails.Template + " from storage " + storageLogInfo.Template + " by scan " + scanLogInfo.Template;

            // The workflow token is added only in the success branch, matching the {Workflow}
            // placeholder there.
            object[] tokens = auditLogLevel != AuditLogLevel.Error
                ? [
                    ..fileDetails.DataObjects, ..storageLogInfo.DataObjects, ..scanLogInfo.DataObjects, workflow,
                ]
                : [
                    ..fileDetails.DataObjects, ..storageLogInfo.DataObjects, ..scanLogInfo.DataObjects,
                ];

            return new ObjectScannedLog {
                UserId = "System",
                UserName = "System",
                Category = CategoryType.ScanActivities,
                LogType = LogType.FileScanned,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = message,
                    Tokens = tokens,
                },
            };
        }
    }
}
