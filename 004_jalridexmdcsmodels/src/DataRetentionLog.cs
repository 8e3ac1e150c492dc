/*
 * Builds audit entries for changes to data retention settings. CreateLog takes the level from the
 * caller and treats anything other than Error as success. It chooses a success or failure sentence
 * and appends an action-specific detail from GetLogDetails. The days count appears only in the
 * success text of the two day-change actions.
 */
namespace jalridex.mdcs.models;

public sealed class DataRetentionLog : AuditLog
{
    /// <summary>
    /// days defaults to 0 and is ignored for enable, for disable and for every failure. For
    /// example, ChangeAuditRetentionDays with 30 at Info yields "...updated by X. Audit logs older
    /// than 30 days will be deleted."
    /// </summary>
    public static DataRetentionLog CreateLog(DataRetentionAction dataRetentionAction,
        User user,
        AuditLogLevel auditLogLevel,
        int days = 0)
    {
        return new DataRetentionLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            Category = CategoryType.Settings,
            LogType = LogType.DataRetention,
            LogAuditLogLevel = auditLogLevel,
            Details = auditLogLevel != AuditLogLevel.Error
                ? $"Data retention configuration was successfully updated by {user.GetNiceName()}. {GetLogDetails(dataRetentionAction, days, auditLogLevel)}"
                : $"Data retention configuration could not be updated by {user.GetNiceName()}. {GetLogDetails(dataRetentionAction, days, auditLogLevel)}",
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetLogDetails(DataRetentionAction dataRetentionAction, int days, AuditLogLevel logLevel)
    {
        // Any level other than Error takes the success wording, matching the check in CreateLog.
        if (logLevel != AuditLogLevel.Error)
        {
            return dataRetentionAction switch
            {
                DataRetentionAction.EnableReportRetention => "Reports retention is enabled.",
                DataRetentionAction.DisableReportRetention => "Reports retention is disabled.",
                DataRetentionAction.ChangeReportRetentionDays => $"Reports older than {days} days will be deleted.",
                DataRetentionAction.ChangeAuditRetentionDays =>
                    $"Audit logs older than {days} days will be deleted.",
                _ => throw new ArgumentOutOfRangeException(nameof(dataRetentionAction))
            };
        }

        return dataRetentionAction switch
        {
            DataRetentionAction.EnableReportRetention => "Reports retention could not be enabled.",
            DataRetentionAction.DisableReportRetention => "Reports retention could not be disabled.",
            DataRetentionAction.ChangeReportRetentionDays => "Retention days could not be updated for reports.",
            DataRetentionAction.ChangeAuditRetentionDays => "Retention days could not be updated for audit logs.",
            _ => throw new ArgumentOutOfRangeException(nameof(dataRetentionAction))
        };
    }

    /// <summary>
    /// ChangeAuditRetentionDays is 2 and ChangeReportRetentionDays is 3; the numbers come from
    /// declaration order, not from the order of the switch arms.
    /// </summary>
    public enum DataRetentionAction
    {
        EnableReportRetention = 0,
        DisableReportRetention,
        ChangeAuditRetentionDays,
        ChangeReportRetentionDays
    }
}
