using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

/// <summary>
///     Class to describe the log entry associated with storage actions
/// </summary>
[BsonIgnoreExtraElements]
public sealed class StorageLog : AuditLog
{
    /// <summary>
    ///     Method to create a new storage log entry
    /// </summary>
    /// <param name="storage">The storage object</param>
    /// <param name="action">The <see cref="StorageLogAction" /> action to log</param>
    /// <param name="user">The user object which performed the action</param>
    /// <param name="logAuditLogLevel">The log audit level</param>
    /// <returns>A <see cref="StorageLog" /> object data</returns>
    public static StorageLog CreateLog(Storage storage, StorageLogAction action, User user,
        AuditLogLevel logAuditLogLevel)
    {
        // The log type depends on the action, while the category is always StorageUnits. Both
        // lookups throw for an unmapped action, so a new StorageLogAction needs a case in each
        // one.
        return new StorageLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = logAuditLogLevel,
            Category = CategoryType.StorageUnits,
            LogType = GetLogTypeBasedOnAction(action),
            Details = logAuditLogLevel != AuditLogLevel.Error
                ? $"Storage {storage.GetAuditLogInfo()} was {GetActionTextPastTense(action)} by {user.GetNiceName()}."
                : $"Storage {storage.GetAuditLogInfo()} could not be {GetActionTextPastTense(action)} by {user.GetNiceName()}.",
            TimeStamp = DateTime.UtcNow
        };
    }

    /// <summary>
    ///     Method to map a <see cref="StorageLogAction" /> action to a log type
    /// </summary>
    /// <param name="action">The <see cref="StorageLogAction" /> action to log</param>
    /// <returns>A <see cref="LogType" /> object</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     Thrown if the passed enumeration was not handled by the mapping function
    /// </exception>
    private static LogType GetLogTypeBasedOnAction(StorageLogAction action)
    {
        // This mapping and the past-tense text must stay in step: Delete maps to StorageRemoved
        // and reads "removed", not "deleted".
        return action switch
        {
            StorageLogAction.Add => LogType.StorageAdded,
            StorageLogAction.Update => LogType.StorageUpdated,
            StorageLogAction.Delete => LogType.StorageRemoved,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    /// <summary>
    ///     Auxiliary function which converts an enumeration value to a friendly past text construction (i.e. updated,
    ///     deleted)
    /// </summary>
    /// <param name="action">The <see cref="StorageLogAction" /> action</param>
    /// <returns>A string of the action state</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     Thrown if an enumeration is passed but no text is assigned to it (i.e.
    ///     not handled by the switch block)
    /// </exception>
    private static string GetActionTextPastTense(StorageLogAction action)
    {
        // The text here must agree with the log type chosen above, so that the same action is
        // described consistently in the entry.
        return action switch
        {
            StorageLogAction.Add => "added",
            StorageLogAction.Update => "updated",
            StorageLogAction.Delete => "removed",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }
}
