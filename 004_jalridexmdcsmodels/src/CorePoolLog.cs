/*
 * Builds audit log entries for adding, updating and removing MetaDefender Core pools. CreateLog
 * records the acting user and sets Info for Success and Error for every failure value. It then
 * maps the action to a CorePool log type and builds a message. The nested enums define the
 * accepted actions and results. Delete is worded "removed" or "remove" in the text and maps to
 * CorePoolRemove.
 */
namespace jalridex.mdcs.models;

public sealed class CorePoolLog : AuditLog
{
    public static CorePoolLog CreateLog(CorePool corePool, CorePoolLogAction action, User user,
        CorePoolLogResult result)
    {
        return new CorePoolLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = result == CorePoolLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
            Category = CategoryType.Settings,
            LogType = GetLogTypeBasedOnAction(action),
            Details = GetDetails(corePool, action, user, result),
            TimeStamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// The pool name is written verbatim inside quotes. A null Name, or no pool (a failure to find it), yields empty quotes.
    /// </summary>
    private static string GetDetails(CorePool corePool, CorePoolLogAction action, User user,
        CorePoolLogResult result)
    {
        // The success branch reads corePool.Name without a null check, so a pool must be passed on
        // success; only the failure branch tolerates null.
        if (result == CorePoolLogResult.Success)
        {
            return
                $"MetaDefender Core Pool \"{corePool.Name}\" was {GetActionTextPastTense(action)} by {user.GetNiceName()}.";
        }

        // For example, Delete with FailedToDeleteCorePoolIsInUse gives: User X was unable to
        // remove MetaDefender Core Pool "P" because it is in use.
        return $"User {user.GetNiceName()} was unable to {GetActionTextPresentTense(action)} MetaDefender Core Pool \"{corePool?.Name}\" " +
               $"because {GetFailureReasonText(result)}.";
    }

    /// <summary>
    /// Delete is phrased as "removed", matching the CorePoolRemove log type.
    /// </summary>
    private static string GetActionTextPastTense(CorePoolLogAction action)
    {
        return action switch
        {
            CorePoolLogAction.Add => "added",
            CorePoolLogAction.Update => "updated",
            CorePoolLogAction.Delete => "removed",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPresentTense(CorePoolLogAction action)
    {
        return action switch
        {
            CorePoolLogAction.Add => "add",
            CorePoolLogAction.Update => "update",
            CorePoolLogAction.Delete => "remove",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetFailureReasonText(CorePoolLogResult failureReason)
    {
        // Several failure values share the same generic text. The results are named per action,
        // but the verb comes from the action argument, and the two are not checked against each
        // other.
        return failureReason switch
        {
            CorePoolLogResult.FailedToAddCorePool => "an unexpected error occurred",
            CorePoolLogResult.FailedToAddCorePoolNameAlreadyExists => "a pool with the same name already exists",
            CorePoolLogResult.FailedToUpdateCorePool => "an unexpected error occurred",
            CorePoolLogResult.FailedToUpdateCorePoolNameAlreadyExists => "a pool with the same name already exists",
            CorePoolLogResult.FailedToDeleteCorePool => "an unexpected error occurred",
            CorePoolLogResult.FailedToDeleteCorePoolNotFound => "the requested pool was not found",
            CorePoolLogResult.FailedToDeleteCorePoolIsInUse => "it is in use",
            CorePoolLogResult.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers =>
                "the MetaDefender Core servers associated with it could not be removed",
            _ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null)
        };
    }

    private static LogType GetLogTypeBasedOnAction(CorePoolLogAction action)
    {
        return action switch
        {
            CorePoolLogAction.Add => LogType.CorePoolAdd,
            CorePoolLogAction.Update => LogType.CorePoolUpdate,
            CorePoolLogAction.Delete => LogType.CorePoolRemove,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    public enum CorePoolLogAction
    {
        Add = 0,
        Update = 1,
        Delete = 2
    }

    /// <summary>
    /// Success is 0, so a default-initialized result counts as success. The failure values follow
    /// in declaration order from 1.
    /// </summary>
    public enum CorePoolLogResult
    {
        Success = 0,
        FailedToAddCorePool,
        FailedToAddCorePoolNameAlreadyExists,
        FailedToUpdateCorePool,
        FailedToUpdateCorePoolNameAlreadyExists,
        FailedToDeleteCorePool,
        FailedToDeleteCorePoolNotFound,
        FailedToDeleteCorePoolIsInUse,
        FailedToDeleteCorePoolCouldNotRemoveAssociatedServers
    }
}
