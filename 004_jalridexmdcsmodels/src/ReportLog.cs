/*
 * Builds Reports-category audit entries for a user's attempt to remove scan reports, always with
 * LogType.ReportRemoved. The ReportLogResult sets both the level and the wording: only Success is
 * logged at Info, and every other result at Error. Only the three results about specific scans
 * list them, through GetScansNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    /// <summary>
    /// Scan log that will log involvement in removal of scan reports actions.
    /// </summary>
    [BsonIgnoreExtraElements]
    public sealed class ReportLog : AuditLog
    {
        /// <summary>
        /// The last two results describe a rejected list of IDs rather than particular scans.
        /// </summary>
        public enum ReportLogResult
        {
            Success,
            Failed,
            FailedToDeleteFiles,
            FailedInvalidListOfIds,
            FailedToFilterInstantScheduledAndRtpScans
        }

        public static ReportLog CreateLog(IEnumerable<Scan> scans, User user, ReportLogResult result) =>
            new ()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = result == ReportLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
                Category = CategoryType.Reports,
                LogType = LogType.ReportRemoved,
                Details = GetDetails(scans, user, result),
                TimeStamp = DateTime.UtcNow
            };

        /// <summary>
        /// For the two ID-list failures, scans is never enumerated, so an empty sequence is fine
        /// there. The other three results enumerate it once each.
        /// </summary>
        private static string GetDetails(IEnumerable<Scan> scans, User user, ReportLogResult result) =>
            result switch
            {
                ReportLogResult.Success =>
                    $"{user.GetNiceName()} removed the following reports and the corresponding file entries: {GetScansNames(scans)}.",
                ReportLogResult.FailedToDeleteFiles =>
                    $"{user.GetNiceName()} tried to remove the following reports: {GetScansNames(scans)}, but failed to delete the corresponding file entries.",
                ReportLogResult.Failed =>
                    $"{user.GetNiceName()} was unable to remove the following reports: {GetScansNames(scans)}.",
                ReportLogResult.FailedInvalidListOfIds =>
                    $"{user.GetNiceName()} was unable to remove scans because the list of IDs is not valid",
                ReportLogResult.FailedToFilterInstantScheduledAndRtpScans =>
                    $"{user.GetNiceName()} was unable to remove scans because the list contains invalid IDs",
                _ => throw new ArgumentOutOfRangeException(nameof(result))
            };

        /// <summary>
        /// Example: two scans whose GetAuditLogInfo returns "A" and "B" give "A, B". An empty
        /// sequence gives an empty string.
        /// </summary>
        private static string GetScansNames(IEnumerable<Scan> scans) =>
            string.Join(", ", scans.Select(s => s.GetAuditLogInfo()));
    }
}
