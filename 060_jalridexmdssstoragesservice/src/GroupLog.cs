/*
 * Builds audit log messages for group add, update and delete actions, in the same way as the
 * account log builder but with the GroupUnits category and group log types. A blank user id or
 * name becomes "System". An error level yields "could not be" in the template and any other level
 * yields "was". Actions other than Add, Update and Delete throw ArgumentOutOfRangeException, from
 * the log type lookup first, since that initializer runs before the template.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
internal sealed class GroupLog : LogMessageDto
{
    //This method will set the log template and log type based on the action parameter
    public static GroupLog CreateLog(GroupDto groupDto, GroupLogAction action, UserInfo user, AuditLogLevel logAuditLogLevel) => new()
    {
        UserId = string.IsNullOrWhiteSpace(user.UserId) ? "System" : user.UserId,
        UserName = string.IsNullOrWhiteSpace(user.UserName) ? "System" : user.UserName,
        LogAuditLogLevel = logAuditLogLevel,
        Category = CategoryType.GroupUnits,
        LogType = GetLogTypeBasedOnAction(action),
        TimeStamp = DateTime.UtcNow,
        LogTemplate = GetTemplateAndDetails(groupDto, action, user, logAuditLogLevel == AuditLogLevel.Error ? "could not be" : "was")
    };

    /// <summary>
    /// Example: Delete at a non-error level gives "Group &lt;group fragment&gt; was {Action} by
    /// {User}." with tokens [...group data, "removed", user.UserName]. The token order must match
    /// the placeholders.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(GroupDto groupDto, GroupLogAction action, UserInfo user, string auditLevelMessage) =>
        new()
        {
            Template = $"Group {groupDto.GetLogInfo().Template} {auditLevelMessage} {{Action}} by {{User}}.",
            Tokens = [.. groupDto.GetLogInfo().DataObjects, GetActionTextPastTense(action), user.UserName]
        };

    /// <summary>
    /// Delete maps to GroupRemoved, and its action word is "removed", not "deleted".
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(GroupLogAction action) => action switch
    {
        GroupLogAction.Add => LogType.GroupAdded,
        GroupLogAction.Update => LogType.GroupUpdated,
        GroupLogAction.Delete => LogType.GroupRemoved,
        _ => throw new ArgumentOutOfRangeException(nameof(action)),
    };

    private static string GetActionTextPastTense(GroupLogAction action) => action switch
    {
        GroupLogAction.Add => "added",
        GroupLogAction.Update => "updated",
        GroupLogAction.Delete => "removed",
        _ => throw new ArgumentOutOfRangeException(nameof(action)),
    };
}
