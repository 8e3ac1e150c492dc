/*
 * Builds audit entries for when Deep CDR remediation is enabled, disabled or has its handling
 * option changed for a storage. CreateLog files them under PostActions with the DeepCdrRemediation
 * type. It hands the text to GetLogDetails, which branches on the action and on whether the level
 * is Error.
 */
namespace jalridex.mdcs.models;

public sealed class DeepCdrRemediationLog : AuditLog
{
    /// <summary>
    /// Product label shared by every message.
    /// </summary>
    private const string DeepCdr = "Deep CDR";

    public static DeepCdrRemediationLog CreateLog(DeepCdrConfig deepCdrConfig,
        DeepCdrAction actionType,
        Storage storage,
        User user,
        AuditLogLevel auditLogLevel)
    {
        return new DeepCdrRemediationLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.PostActions,
            LogType = LogType.DeepCdrRemediation,
            Details = GetLogDetails(deepCdrConfig, auditLogLevel, user, storage, actionType),
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetLogDetails(DeepCdrConfig deepCdrConfig,
        AuditLogLevel auditLogLevel,
        User user,
        Storage storage,
        DeepCdrAction actionType)
    {
        // The Enabled and Changed success texts read the handling option from deepCdrConfig, so it
        // must be non-null there; the other branches never touch it. The Disabled success text
        // uses storage.Name alone, while every other branch uses GetAuditLogInfo.
        return actionType switch
        {
            DeepCdrAction.Enabled => auditLogLevel != AuditLogLevel.Error
                ? $"{DeepCdr} with {deepCdrConfig.DeepCdrOriginalFileHandlingType.GetNiceName()} handling option was enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                : $"{DeepCdr} could not be enabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
            DeepCdrAction.Disabled => auditLogLevel != AuditLogLevel.Error
                ? $"{DeepCdr} was disabled by {user.GetNiceName()} for storage {storage.Name}."
                : $"{DeepCdr} could not be disabled by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
            DeepCdrAction.Changed => auditLogLevel != AuditLogLevel.Error
                ? $"{DeepCdr} handling option was changed to {deepCdrConfig.DeepCdrOriginalFileHandlingType.GetNiceName()} by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}."
                : $"{DeepCdr} handling option could not be changed by {user.GetNiceName()} for storage {storage.GetAuditLogInfo()}.",
            _ => throw new ArgumentOutOfRangeException(nameof(actionType))
        };
    }
    
    /// <summary>
    /// Enabled is 0, so a default action value means Enabled.
    /// </summary>
    public enum DeepCdrAction
    {
        Enabled = 0,
        Disabled,
        Changed
    }
}
