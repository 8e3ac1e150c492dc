/*
 * Builds audit log entries for changes to data retention settings. CreateLog fills in the user,
 * the Settings category, the level and a UTC timestamp, then asks GetTemplateAndDetails for the
 * message. That message is a general success or failure sentence with a {User} placeholder,
 * followed by an action-specific sentence that GetLogDetails looks up in a static table keyed by
 * action. Only the table entries marked RequiresDays have the day count formatted into them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class DataRetentionLog : LogMessageDto
{
    /// <summary>
    /// Holds the success and error sentences for one action; RequiresDays tells GetLogDetails
    /// whether to substitute the day count into {0}.
    /// </summary>
    private sealed record DataRetentionTemplate(string SuccessTemplate, string ErrorTemplate, bool RequiresDays = false);

    /// <summary>
    /// Each of the five DataRetentionAction values has an entry; adding an enum value without
    /// adding an entry here makes GetLogDetails throw.
    /// </summary>
    private static readonly Dictionary<DataRetentionAction, DataRetentionTemplate> DataRetentionTemplates = new Dictionary<DataRetentionAction, DataRetentionTemplate>
    {
        {
            DataRetentionAction.EnableReportRetention,
            new DataRetentionTemplate("Reports retention is enabled.", "Reports retention could not be enabled.")
        },
        {
            DataRetentionAction.DisableReportRetention,
            new DataRetentionTemplate("Reports retention is disabled.", "Reports retention could not be disabled.")
        },
        {
            DataRetentionAction.ChangeReportRetentionDays,
            new DataRetentionTemplate("Reports older than {0} days will be deleted.", "Retention days could not be updated for reports.", true)
        },
        {
            DataRetentionAction.ChangeAuditRetentionDays,
            new DataRetentionTemplate("Audit logs older than {0} days will be deleted.", "Retention days could not be updated for audit logs.", true)
        },
        {
            DataRetentionAction.ChangeRtpHistoryRetentionDays,
            new DataRetentionTemplate("Files processed during Real-Time Processing older than {0} days will be deleted.", "Retention days could not be updated for Real-Time Processing history.", true)
        }
    };

    public enum DataRetentionAction
    {
        EnableReportRetention,
        DisableReportRetention,
        ChangeAuditRetentionDays,
        ChangeReportRetentionDays,
        ChangeRtpHistoryRetentionDays
    }

    /// <summary>
    /// The days value defaults to 0 and is used only by actions whose template has RequiresDays
    /// set; user must be non-null because its Id and UserName are read directly.
    /// </summary>
    public static DataRetentionLog CreateLog(DataRetentionAction dataRetentionAction, UserDto user, AuditLogLevel auditLogLevel, int days = 0)
    {
        return new DataRetentionLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            Category = CategoryType.Settings,
            LogType = LogType.DataRetention,
            LogAuditLogLevel = auditLogLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(dataRetentionAction, user, auditLogLevel, days)
        };
    }

    private static LogTemplate GetTemplateAndDetails(DataRetentionAction dataRetentionAction, UserDto user, AuditLogLevel auditLogLevel, int days)
    {
        // The doubled braces keep {User} as literal placeholder text for the Tokens to fill. For
        // example, Info with ChangeReportRetentionDays and days 30 gives "Data retention
        // configuration was successfully updated by {User}. Reports older than 30 days will be
        // deleted."
        return new LogTemplate
        {
            Template = $"Data retention configuration {(auditLogLevel == AuditLogLevel.Error ? "could not be" : "was successfully")} updated by {{User}}. " + GetLogDetails(dataRetentionAction, days, auditLogLevel),
            Tokens = [user.GetNiceName()]
        };
    }

    private static string GetLogDetails(DataRetentionAction dataRetentionAction, int days, AuditLogLevel logLevel)
    {
        // An action with no table entry fails here instead of producing a log entry without
        // details.
        if (!DataRetentionTemplates.TryGetValue(dataRetentionAction, out var template))
        {
            throw new ArgumentOutOfRangeException(nameof(dataRetentionAction));
        }

        // Every level other than Error, including warnings, takes the success wording.
        var logTemplate = logLevel != AuditLogLevel.Error ? template.SuccessTemplate : template.ErrorTemplate;

        // InvariantCulture keeps the day count's formatting independent of the server culture; the
        // error sentences contain no {0}, so formatting them returns them unchanged.
        return template.RequiresDays ? string.Format(CultureInfo.InvariantCulture, logTemplate, days) : logTemplate;
    }
}
