/*
 * Creates on-demand scan request logs through two overloads. One takes a single file and the other
 * takes a scan that rescans multiple files. Both copy the user id and name from UserInfo and fix
 * Info level, Settings category and the OnDemandScanRequest type. Each puts the target's log info
 * into a success sentence. The method returns a plain LogMessageDto rather than a derived log
 * type.
 */
using System;
using System.Linq;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.infrastructure {
    public static class OnDemandScanLog {
        /// <summary>
        ///     Creates a log for on-demand scan request.
        /// </summary>
        /// <param name="file">The file being requested for on-demand scan.</param>
        /// <param name="userInfo">The user information who requested the scan.</param>
        /// <returns>A <see cref="LogMessageDto" /> containing the details of requesting on-demand scanning a file.</returns>
        public static LogMessageDto CreateLog(FileDto file, UserInfo userInfo) {
            // The user identity comes from UserInfo rather than UserDto, so no display name is
            // computed here.
            var userId = userInfo.UserId;
            var userName = userInfo.UserName;

            return new LogMessageDto {
                Category = CategoryType.Settings,
                LogType = LogType.OnDemandScanRequest,
                UserId = userId,
                UserName = userName,
                LogAuditLogLevel = AuditLogLevel.Info,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = GetTemplateAndDetails(file.GetLogInfo()),
            };
        }

        public static LogMessageDto CreateLog(ScanDto scan, UserInfo userInfo) {
            var userId = userInfo.UserId;
            var userName = userInfo.UserName;

            return new LogMessageDto {
                Category = CategoryType.Settings,
                LogType = LogType.OnDemandScanRequest,
                UserId = userId,
                UserName = userName,
                LogAuditLogLevel = AuditLogLevel.Info,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = GetTemplateAndDetailsForFilteredOnDemand(scan.GetLogInfo()),
            };
        }

        /// <summary>
        /// The file's own template is embedded in the sentence. Its DataObjects are copied with
        /// ToArray, so the tokens follow the file's placeholders in their original order.
        /// </summary>
        private static LogTemplate GetTemplateAndDetails(TemplateLog fileTemplateLog) {
            return new LogTemplate {
                Template = "Successfully sent request to scan file on demand " + fileTemplateLog.Template + " . Action performed by {UserName}",
                Tokens = fileTemplateLog.DataObjects.ToArray(),
            };
        }

        /// <summary>
        /// Works the same as the single-file case, except the embedded template and tokens come
        /// from the scan's log info.
        /// </summary>
        private static LogTemplate GetTemplateAndDetailsForFilteredOnDemand(TemplateLog scanTemplateLog) {
            return new LogTemplate {
                Template = "Successfully sent request to rescan multiple files on demand for " + scanTemplateLog.Template + " . Action performed by {UserName}",
                Tokens = scanTemplateLog.DataObjects.ToArray(),
            };
        }
    }
}
