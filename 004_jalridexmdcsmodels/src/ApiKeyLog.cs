/*
 * Builds audit log entries for adding, updating or deleting API keys. CreateLog copies the acting
 * user and sets Info on success and Error otherwise. It maps the action to a log type and
 * assembles the message through tense and reason helpers. Each helper throws
 * ArgumentOutOfRangeException for a value it does not cover.
 */
namespace jalridex.mdcs.models;

public sealed class ApiKeyLog : AuditLog
{
    public static ApiKeyLog CreateLog(ApiKey apiKey, ApiKeyLogAction action, User user, ApiKeyLogResult result)
    {
        return new ApiKeyLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = result == ApiKeyLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
            Category = CategoryType.Settings,
            LogType = GetLogTypeBasedOnAction(action),
            Details = GetDetails(apiKey, action, user, result),
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetDetails(ApiKey apiKey, ApiKeyLogAction action, User user, ApiKeyLogResult result)
    {
        if (result == ApiKeyLogResult.Success)
        {
            // Only the first six characters of the key are shown, followed by "...". Substring
            // throws ArgumentOutOfRangeException if the value is shorter than six characters, and
            // a null value throws.
            return $"API Key \"{apiKey.Value.Substring(0, 6)}...\" was {GetActionTextPastTense(action)} by {user.GetNiceName()}.";
        }

        // For example, Delete with FailedApiKeyNotFound gives: User X was unable to delete API Key
        // "abcdef" because the requested API Key was not found. The apiKey value is read here too,
        // so it must be non-null even when the key was not found.
        return $"User {user.GetNiceName()} was unable to {GetActionTextPresentTense(action)} API Key \"{apiKey.Value.Substring(0, 6)}\" " +
               $"because {GetFailureReasonText(result)}.";
    }

    private static string GetActionTextPastTense(ApiKeyLogAction action)
    {
        return action switch
        {
            ApiKeyLogAction.Add => "added",
            ApiKeyLogAction.Update => "updated",
            ApiKeyLogAction.Delete => "deleted",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPresentTense(ApiKeyLogAction action)
    {
        return action switch
        {
            ApiKeyLogAction.Add => "add",
            ApiKeyLogAction.Update => "update",
            ApiKeyLogAction.Delete => "delete",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetFailureReasonText(ApiKeyLogResult failureReason)
    {
        // Only failure values are mapped, so passing Success throws. GetDetails calls this only
        // for non-success results.
        return failureReason switch
        {
            ApiKeyLogResult.FailedAction => "an unexpected error occurred",
            ApiKeyLogResult.FailedUserNotFound => "the requested user was not found",
            ApiKeyLogResult.FailedApiKeyNotFound => "the requested API Key was not found",
            ApiKeyLogResult.FailedApiKeyAlreadyExists => "an API Key with the same value already exists",
            _ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null)
        };
    }
    
    private static LogType GetLogTypeBasedOnAction(ApiKeyLogAction action)
    {
        return action switch
        {
            ApiKeyLogAction.Add => LogType.ApiKeyAdd,
            ApiKeyLogAction.Update => LogType.ApiKeyUpdate,
            ApiKeyLogAction.Delete => LogType.ApiKeyDelete,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }
}
