/*
 * Builds the audit log message for a scan pool action, naming the pool by its Name rather than a
 * Url. The action selects the log type and the verb, the response's result selects the level and
 * the template, and the user and timestamp come from the caller.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal static class ScanPoolLog
{
    /// <summary>
    /// userInfo is read directly, so it must be non-null; an unknown action throws
    /// ArgumentOutOfRangeException while the log type is chosen.
    /// </summary>
    public static LogMessageDto CreateLog(ScanPool scanPool, ScanPoolLogAction action,
        HandlerResponse response, UserInfo userInfo, DateTime timestamp)
    {
        var userId = userInfo.UserId;
        var userName = userInfo.UserName;

        // Only a Success result is logged at Information; every other result, including Conflict
        // and NotFound, is logged at Error.
        return new LogMessageDto
        {
            Category = CategoryType.ScanInventory,
            LogType = GetLogTypeBasedOnAction(action),
            UserId = userId,
            UserName = userName,
            LogAuditLogLevel = response.Result == HandlerResponse.ResultType.Success ? AuditLogLevel.Information : AuditLogLevel.Error,
            TimeStamp = timestamp,
            LogTemplate = GetTemplateAndDetails(scanPool, action, response)
        };
    }

    /// <summary>
    /// Fills the success template; for example, Update gives "updated". Unknown actions throw.
    /// </summary>
    private static string GetActionTextPastTense(ScanPoolLogAction action)
    {
        return action switch
        {
            ScanPoolLogAction.Add => "added",
            ScanPoolLogAction.Update => "updated",
            ScanPoolLogAction.Delete => "deleted",
            ScanPoolLogAction.Import => "imported",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPresentTense(ScanPoolLogAction action)
    {
        return action switch
        {
            ScanPoolLogAction.Add => "add",
            ScanPoolLogAction.Update => "update",
            ScanPoolLogAction.Delete => "delete",
            ScanPoolLogAction.Import => "import",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    /// <summary>
    /// Maps each of the four actions to its Scanpool log type; any other value throws.
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(ScanPoolLogAction action)
    {
        return action switch
        {
            ScanPoolLogAction.Add => LogType.Scanpool_Add,
            ScanPoolLogAction.Update => LogType.Scanpool_Update,
            ScanPoolLogAction.Delete => LogType.Scanpool_Delete,
            ScanPoolLogAction.Import => LogType.Scanpool_Import,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    /// <summary>
    /// For a Success of Add on a pool named P, the tokens are P and "added"; all other results,
    /// including values outside the listed ones, go to GetErrorLog.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(ScanPool scanPool, ScanPoolLogAction action, HandlerResponse response)
    {
        var result = response.Result;

        return result switch
        {
            HandlerResponse.ResultType.Success => new LogTemplate
            {
                Template = "Scan Pool {ScanPool} was {Action} by {UserName}.",
                Tokens =
                [
                    scanPool.Name, GetActionTextPastTense(action)
                ]
            },
            HandlerResponse.ResultType.Failure => GetErrorLog(scanPool, action, response),
            HandlerResponse.ResultType.Conflict => GetErrorLog(scanPool, action, response),
            HandlerResponse.ResultType.NotFound => GetErrorLog(scanPool, action, response),
            _ => GetErrorLog(scanPool, action, response)
        };
    }

    /// <summary>
    /// Tokens follow the template's placeholder order: present-tense verb, pool name, then the
    /// response message, with null turned into an empty string.
    /// </summary>
    private static LogTemplate GetErrorLog(ScanPool scanPool, ScanPoolLogAction action, HandlerResponse response)
    {
        return new LogTemplate
        {
            Template =
                "Unable to {Action} Scan Pool {ScanPool}. Response message: {ErrorMessage}. Action performed by {UserName}.",
            Tokens =
            [
                GetActionTextPresentTense(action), scanPool.Name, response.ResponseMessage ?? ""
            ]
        };
    }
}
