using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class ObjectDiscoveryFinishedLog : LogMessageDto {
        /// <summary>
        ///     Creates a log indicating that a file object has been discovered under the specified storage location.
        ///     The log contains detailed information about the discovered file and the associated scan.
        /// </summary>
        /// <param name="storage">The storage location where the file object was discovered.</param>
        /// <param name="scan">The scan associated with the file discovery.</param>
        /// <param name="file">The file object that was discovered. Must not be null.</param>
        /// <param name="auditLogLevel">The audit log level for the created log entry. Defaults to <see cref="AuditLogLevel.Info" />.</param>
        /// <returns> An instance of <see cref="ObjectDiscoveryFinishedLog" /> containing detailed metadata about the discovered file.</returns>
        public static ObjectDiscoveryFinishedLog CreateLog(NewStorage storage, ScanDto scan, FileDto file, AuditLogLevel auditLogLevel = AuditLogLevel.Info) {
            return CreateLogInternal(storage, scan, file, auditLogLevel);
        }

        private static ObjectDiscoveryFinishedLog CreateLogInternal(NewStorage storage, ScanDto scan, FileDto file, AuditLogLevel auditLogLevel) {
            // The label is prepended directly to the file template with no space between them.
            var (fileDetails, fileLabel) = file.GetLogInfoWithLabel();

            return new ObjectDiscoveryFinishedLog {
                UserId = "System",
                UserName = "System",
                Category = CategoryType.ScanActivities,
                LogType = LogType.FileDiscovered,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = fileLabel + fileDetails.Template + " from storage " + storage.GetLogInfo().Template + " was discovered by scan " + scan.GetLogInfo().Template + " " + GetRealTimeScanConfigHandlingType(scan),
                    Tokens = scan.ScanType != ScanType.RealTime
                        ? [..fileDetails.DataObjects, ..storage.GetLogInfo().DataObjects, ..scan.GetLogInfo().DataObjects]
                        : [
                            ..fileDetails.DataObjects, ..storage.GetLogInfo().DataObjects, ..scan.GetLogInfo().DataObjects,
                            scan.ScanConfigDto.RealTimeScanConfig?.HandlingType.ToString() ?? string.Empty,
                        ],
                },
            };
        }

        /// <summary>
        /// Must agree with the token branch above: the placeholder exists only when ScanType is
        /// RealTime.
        /// </summary>
        private static string GetRealTimeScanConfigHandlingType(ScanDto scan) {
            if (scan.ScanType != ScanType.RealTime) {
                return string.Empty;
            }

            return " (Discovery mode: {HandlingType})";
        }
    }
}
