/*
 * Builds audit log messages for account add, update and delete actions. CreateLog sets the user
 * fields, and a blank user id or name becomes "System". It stamps the current UTC time and uses
 * the action to pick both the log type and the past-tense wording. An error level makes the
 * template read "could not be" and any other level makes it read "was". Any action other than Add,
 * Update or Delete throws ArgumentOutOfRangeException.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;


internal sealed class AccountLog : LogMessageDto
{
    //This method will set the log template and log type based on the action parameter
    public static AccountLog CreateLog(AccountDto account, AccountLogAction action, UserInfo user, AuditLogLevel logAuditLogLevel) => new()
    {
        UserId = string.IsNullOrWhiteSpace(user.UserId) ? "System" : user.UserId,
        UserName = string.IsNullOrWhiteSpace(user.UserName) ? "System" : user.UserName,
        LogAuditLogLevel = logAuditLogLevel,
        Category = CategoryType.AccountUnits,
        LogType = GetLogTypeBasedOnAction(action),
        TimeStamp = DateTime.UtcNow,
        LogTemplate = GetTemplateAndDetails(account, action, user, logAuditLogLevel == AuditLogLevel.Error ? "could not be" : "was")
    };

    /// <summary>
    /// The tokens must follow the same order as the template's placeholders: the account's own data
    /// objects first, then the action word, then the user name. For example, Update at Error level
    /// gives "Account &lt;account fragment&gt; could not be {Action} by {User}." with tokens
    /// [...account data, "updated", user.UserName].
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(AccountDto account, AccountLogAction action, UserInfo user, string auditLevelMessage) =>
        new()
        {
            Template = $"Account {account.GetLogInfo().Template} {auditLevelMessage} {{Action}} by {{User}}.", Tokens = [.. account.GetLogInfo().DataObjects, GetActionTextPastTense(action), user.UserName]
        };

    /// <summary>
    /// The LogType initializer runs before the template is built, so an unknown action throws here
    /// first.
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(AccountLogAction action) => action switch
    {
        AccountLogAction.Add => LogType.AccountAdded,
        AccountLogAction.Update => LogType.AccountUpdated,
        AccountLogAction.Delete => LogType.AccountRemoved,
        _ => throw new ArgumentOutOfRangeException(nameof(action)),
    };

    private static string GetActionTextPastTense(AccountLogAction action)
    {
        return action switch
        {
            AccountLogAction.Add => "added",
            AccountLogAction.Update => "updated",
            AccountLogAction.Delete => "removed",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }
}
