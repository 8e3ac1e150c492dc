/*
 * Builds the audit log message recorded for a scan instance action: the action picks the log type
 * and verb, the response's result picks the level and the template, and the caller supplies the
 * user and timestamp. Success produces a past-tense sentence; every other result produces an error
 * sentence carrying the response message.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal static class ScanInstanceLog
{
    /// <summary>
    /// userInfo must not be null, since its id and name are read directly. An action outside Add,
    /// Update, Delete and Import throws ArgumentOutOfRangeException from GetLogTypeBasedOnAction.
    /// </summary>
    public static LogMessageDto CreateLog(ScanInstance scanInstance, ScanInstanceLogAction action,
        HandlerResponse response, UserInfo userInfo, DateTime timestamp)
    {
        var userId = userInfo.UserId;
        var userName = userInfo.UserName;

        // The level is Information only for Success; Failure, Conflict, NotFound and any other
        // result are logged as Error.
        return new LogMessageDto
        {
            Category = CategoryType.ScanInventory,
            LogType = GetLogTypeBasedOnAction(action),
            UserId = userId,
            UserName = userName,
            LogAuditLogLevel = response.Result == HandlerResponse.ResultType.Success ? AuditLogLevel.Information : AuditLogLevel.Error,
            TimeStamp = timestamp,
            LogTemplate = GetTemplateAndDetails(scanInstance, action, response)
        };
    }

    private static LogTemplate GetTemplateAndDetails(ScanInstance scanInstance, ScanInstanceLogAction action, HandlerResponse response)
    {
        var result = response.Result;

        // Tokens are positional and follow the placeholders in the template's order; for a Success
        // of Add on an instance whose Url is u, the tokens are u and "added".
        return result switch
        {
            HandlerResponse.ResultType.Success => new LogTemplate
            {
                Template = "Scan Instance {ScanInstance} was {Action} by {UserName}.",
                Tokens = [scanInstance.Url, GetActionTextPastTense(action)]
            },
            HandlerResponse.ResultType.Failure => GetErrorLog(scanInstance, action, response),
            HandlerResponse.ResultType.Conflict => GetErrorLog(scanInstance, action, response),
            HandlerResponse.ResultType.NotFound => GetErrorLog(scanInstance, action, response),
            _ => GetErrorLog(scanInstance, action, response)
        };
    }

    /// <summary>
    /// Used for every non-Success result. A null ResponseMessage becomes an empty string, so a
    /// Failure of Delete with no message yields the tokens "delete", the Url and an empty string.
    /// </summary>
    private static LogTemplate GetErrorLog(ScanInstance scanInstance, ScanInstanceLogAction action, HandlerResponse response)
    {
        return new LogTemplate
        {
            Template =
                "Unable to {Action} Scan Instance {ScanInstance}. Response message: {ErrorMessage}. Action performed by {UserName}.",
            Tokens = [GetActionTextPresentTense(action), scanInstance.Url, response.ResponseMessage ?? ""]
        };
    }

    /// <summary>
    /// The past-tense verb fills the success template and the present-tense one below fills the
    /// error template; both throw for an action outside the four known values.
    /// </summary>
    private static string GetActionTextPastTense(ScanInstanceLogAction action)
    {
        return action switch
        {
            ScanInstanceLogAction.Add => "added",
            ScanInstanceLogAction.Update => "updated",
            ScanInstanceLogAction.Delete => "deleted",
            ScanInstanceLogAction.Import => "imported",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPresentTense(ScanInstanceLogAction action)
    {
        return action switch
        {
            ScanInstanceLogAction.Add => "add",
            ScanInstanceLogAction.Update => "update",
            ScanInstanceLogAction.Delete => "delete",
            ScanInstanceLogAction.Import => "import",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static LogType GetLogTypeBasedOnAction(ScanInstanceLogAction action)
    {
        return action switch
        {
            ScanInstanceLogAction.Add => LogType.Scaninstance_Add,
            ScanInstanceLogAction.Update => LogType.Scaninstance_Update,
            ScanInstanceLogAction.Delete => LogType.Scaninstance_Delete,
            ScanInstanceLogAction.Import => LogType.Scaninstance_Import,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }
}
