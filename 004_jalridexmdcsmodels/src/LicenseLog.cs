/*
 * Creates the settings audit entry for activating a license online or offline, or for deactivating
 * it. The level comes from the caller and the user from the given User.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonIgnoreExtraElements]
    public sealed class LicenseLog : AuditLog
    {
        public static LicenseLog CreateLog(LicenseAction action, User user, AuditLogLevel auditLogLevel)
        {
            // Only Error switches to the "failed to be" wording; Warn and Info both read as
            // success. LogType is computed before Details, so an unknown action throws from
            // GetLogTypeBasedOnAction first.
            return new LicenseLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = auditLogLevel,
                Category = CategoryType.Settings,
                LogType = GetLogTypeBasedOnAction(action),
                Details = auditLogLevel != AuditLogLevel.Error
                    ? $"License was {GetActionText(action)} by {user.GetNiceName()}."
                    : $"License failed to be {GetActionText(action)} by {user.GetNiceName()}.",
                TimeStamp = DateTime.UtcNow
            };
        }

        private static LogType GetLogTypeBasedOnAction(LicenseAction action)
        {
            return action switch
            {
                LicenseAction.OnlineActivation => LogType.OnlineLicenseActivated,
                LicenseAction.OfflineActivation => LogType.OfflineLicenseActivated,
                LicenseAction.Deactivation => LogType.LicenseDeactivated,
                _ => throw new ArgumentOutOfRangeException(nameof(action)),
            };
        }

        private static string GetActionText(LicenseAction action)
        {
            // Shares its three cases with GetLogTypeBasedOnAction. A new LicenseAction needs a
            // branch in both, or creating the log throws.
            return action switch
            {
                LicenseAction.OnlineActivation => "online activated ",
                LicenseAction.OfflineActivation => "offline activated ",
                LicenseAction.Deactivation => "deactivated",
                _ => throw new ArgumentOutOfRangeException(nameof(action)),
            };
        }
    }
}
