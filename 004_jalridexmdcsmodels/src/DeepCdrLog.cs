/*
 * Builds audit entries for reverting Deep CDR on a file. Both actions are logged under the
 * Processes category with the FileDecryption log type. The message depends on the action and on
 * whether the caller's level is Error.
 */
namespace jalridex.mdcs.models;

public sealed class DeepCdrLog : AuditLog
{
    public static DeepCdrLog CreateLog(string filePath, DeepCdrLogAction action, User user, AuditLogLevel auditLogLevel)
    {
        return new DeepCdrLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.Processes,
            LogType = LogType.FileDecryption,
            Details = GetLogDetails(user, auditLogLevel, action, filePath),
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetLogDetails(User user, AuditLogLevel auditLogLevel, DeepCdrLogAction action, string filePath)
    {
        // The RevertComplete text never names the user, while RevertStart does. For example,
        // RevertStart at Error yields: User X failed to start decryption for file P.
        return action switch
        {
            DeepCdrLogAction.RevertComplete => auditLogLevel != AuditLogLevel.Error
                ? $"Deep CDR reverted. File {filePath} was changed back to the original version."
                : $"Failed to revert Deep CDR for file {filePath}.",
            DeepCdrLogAction.RevertStart => auditLogLevel != AuditLogLevel.Error
                ? $"User {user.GetNiceName()} started decryption for file {filePath}."
                : $"User {user.GetNiceName()} failed to start decryption for file {filePath}.",
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
        };
    }

    public enum DeepCdrLogAction
    {
        RevertComplete,
        RevertStart
    }
}
