/*
 * Builds the audit entry for adding, updating, deleting, importing or skipping a scan schedule.
 * CreateLog resolves who acted, maps the action to a log type and hands the message to
 * GetTemplateAndDetails. That method picks a success or failure template by audit level and builds
 * its tokens from the schedule's, storage's and workflow's log-info pieces. An action outside the
 * five known ones throws from the type or text mapping.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class ScanScheduleLog : LogMessageDto
{
    /// <summary>
    /// Returns a plain LogMessageDto rather than a ScanScheduleLog instance.
    /// </summary>
    public static LogMessageDto CreateLog(UserInfo user, NewStorage storage, WorkflowDto workflow, ScheduledScanDto scheduleScan,
        ScanScheduleLogAction logAction, AuditLogLevel logLevel)
    {
        // Id and name each fall back to "System" when the user, or that value, is null.
        var userId = user?.UserId ?? "System";
        var userName = user?.UserName ?? "System";

        return new LogMessageDto
        {
            UserId = userId,
            UserName = userName,
            Category = CategoryType.ScanActivities,
            LogType = GetLogTypeBasedOnAction(logAction),
            LogAuditLogLevel = logLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(storage, workflow, scheduleScan, logAction, logLevel, userName),
        };
    }

    private static LogTemplate GetTemplateAndDetails(NewStorage storage, WorkflowDto workflow, ScheduledScanDto scheduleScan,
        ScanScheduleLogAction logAction, AuditLogLevel logLevel, string userName)
    {
        // Any level other than Error gives the past-tense form, which includes the workflow.
        // Tokens must follow placeholder order: for Update at Info they are the schedule tokens,
        // "updated", the user name, the storage tokens, then the workflow tokens.
        if (logLevel != AuditLogLevel.Error)
        {
            return new LogTemplate
            {
                Template = "Scan schedule " + scheduleScan.GetScanScheduleLogInfo().Template + " was {Action} by {User} for storage " + storage.GetLogInfo().Template + " with " + workflow.GetWorkflowLogInfo().Template,
                Tokens =
                [
                    ..scheduleScan.GetScanScheduleLogInfo().DataObjects,
                    GetActionTextPastTense(logAction),
                    userName,
                    ..storage.GetLogInfo().DataObjects,
                    ..workflow.GetWorkflowLogInfo().DataObjects,
                ],
            };
        }

        // The Error form uses present tense and leaves the workflow out. {User} comes before
        // {Action} here, so the list starts with the user name; a failed Delete gives the user
        // name, "delete", then the schedule and storage tokens.
        var template = new LogTemplate
        {
            Template = "User {User} was unable to {Action} scan schedule " + scheduleScan.GetScanScheduleLogInfo().Template + storage.GetLogInfo().Template,
        };

        var tokens = new List<object> {userName, GetActionTextPresentTense(logAction)};
        tokens.AddRange(scheduleScan.GetScanScheduleLogInfo().DataObjects);
        tokens.AddRange(storage.GetLogInfo().DataObjects);

        template.Tokens = tokens.ToArray();
        return template;
    }

    private static LogType GetLogTypeBasedOnAction(ScanScheduleLogAction scanScheduleActionType) => scanScheduleActionType switch
    {
        ScanScheduleLogAction.Add => LogType.ScanScheduleAdd,
        ScanScheduleLogAction.Update => LogType.ScanScheduleUpdate,
        ScanScheduleLogAction.Delete => LogType.ScanScheduleDelete,
        ScanScheduleLogAction.Import => LogType.ScanScheduleImport,
        ScanScheduleLogAction.Skip => LogType.ScanScheduleSkip,
        _ => throw new ArgumentOutOfRangeException(nameof(scanScheduleActionType), scanScheduleActionType, null)
    };

    private static string GetActionTextPastTense(ScanScheduleLogAction action) => action switch
    {
        ScanScheduleLogAction.Add => "added",
        ScanScheduleLogAction.Update => "updated",
        ScanScheduleLogAction.Delete => "deleted",
        ScanScheduleLogAction.Import => "imported",
        ScanScheduleLogAction.Skip => "skipped",
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };

    private static string GetActionTextPresentTense(ScanScheduleLogAction action) => action switch
    {
        ScanScheduleLogAction.Add => "add",
        ScanScheduleLogAction.Update => "update",
        ScanScheduleLogAction.Delete => "delete",
        ScanScheduleLogAction.Import => "import",
        ScanScheduleLogAction.Skip => "skip",
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };
}
