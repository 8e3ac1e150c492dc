using MongoDB.Bson.Serialization.Attributes;
using jalridex.mdcs.models;

namespace jalridex.mdcs.models;

/// <summary>
///     Class to describe the log entry associated with Rtp actions
/// </summary>
[BsonIgnoreExtraElements]
public sealed class RtpScanLog : AuditLog
{
    /// <summary>
    ///     The action type
    /// </summary>
    public enum RtpScanAction
    {
        /// <summary>
        ///     The Rtp has been enabled
        /// </summary>
        Enabled,

        /// <summary>
        ///     The Rtp has been disabled
        /// </summary>
        Disabled,

        /// <summary>
        ///     The Rtp handling type has been changed
        /// </summary>
        Changed
    }

    /// <summary>
    ///     Method to create a new Rtp log entry
    /// </summary>
    /// <param name="newFilesScanConfig">The new <see cref="NewFilesScanConfig" /> object</param>
    /// <param name="action">The <see cref="RtpScanAction" /> action</param>
    /// <param name="storage">The storage object to which the action was applied</param>
    /// <param name="user">The user which performed the action</param>
    /// <param name="auditLogLevel">The log audit level</param>
    /// <returns>A <see cref="RtpScanLog" /> object data</returns>
    public static RtpScanLog CreateLog(NewFilesScanConfig newFilesScanConfig, RtpScanAction action,
        Storage storage, User user, AuditLogLevel auditLogLevel)
    {
        // Each call stamps its own UTC time, so two entries built for one change differ in
        // TimeStamp. Only the handling type is read from the config, and only the Changed wording
        // uses it. The config still has to be non-null for every action, as do the user and the
        // storage.
        return new RtpScanLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.StorageUnits,
            LogType = LogType.Rtp,
            Details = GetDetails(action, auditLogLevel, newFilesScanConfig.HandlingType, user, storage),
            TimeStamp = DateTime.UtcNow
        };
    }

    /// <summary>
    ///     Auxiliary function to build the action string and get a log detail based on user inputs
    /// </summary>
    /// <param name="action">The <see cref="RtpScanAction" /> action</param>
    /// <param name="auditLogLevel">The log audit level</param>
    /// <param name="handlingType">The <see cref="NewFilesHandlingType" /> handling type</param>
    /// <param name="user">The user which performed the action</param>
    /// <param name="storage">The storage object to which the action was applied</param>
    /// <returns>Log action details</returns>
    private static string GetDetails(RtpScanAction action, AuditLogLevel auditLogLevel, NewFilesHandlingType handlingType,
        User user, Storage storage)
    {
        // Changed gets its own sentence because its enum name is not a past participle. "Changed"
        // would read wrong after "could not be", so the new handling type is named in its place.
        if (action == RtpScanAction.Changed)
            return auditLogLevel == AuditLogLevel.Error
                ? "Real Time Processing handling type could not be changed " +
                  $"to {GetHandlingTypeString(handlingType)} by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                : "Real Time Processing handling type was changed " +
                  $"to {GetHandlingTypeString(handlingType)} by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.";

        // Enabled and Disabled are lowercased from the enum names, giving "was enabled" or "could
        // not be disabled". Renaming either member changes the log text, and a new member reaching
        // this line prints its raw lowercased name.
        return auditLogLevel == AuditLogLevel.Error
            ? $"Real Time Processing could not be {action.ToString().ToLower()} by {user.GetNiceName()} " +
              $"for storage {storage.GetAuditLogInfo()}."
            : $"Real Time Processing was {action.ToString().ToLower()} by {user.GetNiceName()} " +
              $"for storage {storage.GetAuditLogInfo()}.";
    }

    /// <summary>
    ///     Auxiliary function to get the friendly text of the handling type
    /// </summary>
    /// <param name="handlingType">The <see cref="NewFilesHandlingType" /> handling type</param>
    /// <returns>The string associated with the specified enum</returns>
    private static string GetHandlingTypeString(NewFilesHandlingType handlingType)
    {
        // This throws for any handling type other than Polling or EventBased. That happens only
        // when action is Changed, because the other actions never format the handling type, so
        // adding a handling type without a case here makes logging a change fail.
        return handlingType switch
        {
            NewFilesHandlingType.Polling => "polling",
            NewFilesHandlingType.EventBased => "event based",
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType))
        };
    }
}
