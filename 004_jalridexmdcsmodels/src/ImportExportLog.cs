/*
 * Creates the audit entry for importing or exporting the configuration. CreateLog maps the action
 * to a log type and builds the details. On success they say whether the license and SMTP settings
 * were included; on failure they name the reason. Success gives Info and any other result gives
 * Error.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonIgnoreExtraElements]
    public sealed class ImportExportLog : AuditLog
    {
        public static ImportExportLog CreateLog(ImportExportAction action, bool smtp, bool license, User user, ImportExportLogResult result)
        {
            return new ImportExportLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = result == ImportExportLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
                Category = CategoryType.Settings,
                LogType = GetLogTypeBasedOnAction(action),
                Details = GetDetails(action, user, smtp, license, result),
                TimeStamp = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Actions other than Import and Export throw. LogType is assigned before Details in the
        /// initializer, so this check fails first.
        /// </summary>
        private static LogType GetLogTypeBasedOnAction(ImportExportAction action)
        {
            return action switch
            {
                ImportExportAction.Import => LogType.ConfigurationImported,
                ImportExportAction.Export => LogType.ConfigurationExported,
                _ => throw new ArgumentOutOfRangeException(nameof(action)),
            };
        }

        private static string GetDetails(ImportExportAction action, User user, bool smtp, bool license, ImportExportLogResult result)
        {
            // A failed result must be one of the four reasons GetFailureReasonText knows, or
            // building the log throws ArgumentOutOfRangeException.
            return result == ImportExportLogResult.Success
                ? $"Configuration was {GetTextBasedOnAction(action)} by {user.GetNiceName()}. {GetImportExportAdditionalDetails(license, smtp)}"
                : $"Configuration failed to be {GetTextBasedOnAction(action)} by {user.GetNiceName()} because {GetFailureReasonText(result)}";
        }

        private static string GetImportExportAdditionalDetails(bool isLicenseIncluded, bool isSmtpIncluded)
        {
            // Takes license first, then SMTP, the reverse of CreateLog's order; GetDetails passes
            // them in this order. Example: license true and smtp false give "License was included.
            // SMTP configuration was not included. ".
            return $"License was {(isLicenseIncluded ? "included" : "not included")}. SMTP configuration was {(isSmtpIncluded ? "included" : "not included. ")}";
        }

        private static string GetTextBasedOnAction(ImportExportAction action) => action switch
        {
            ImportExportAction.Import => "imported",
            ImportExportAction.Export => "exported",
            _ => throw new ArgumentOutOfRangeException(nameof(action)),
        };

        private static string GetFailureReasonText(ImportExportLogResult failureReason)
        {
            // Success is not listed here and would throw; GetDetails calls this only for failed
            // results.
            return failureReason switch
            {
                ImportExportLogResult.FailedToUpgradeConfigFile => "the config file could not be upgraded",
                ImportExportLogResult.FailedRequestBodyIsEmpty => "the config file is empty",
                ImportExportLogResult.FailedToActivateLicense => "the license could not be activated",
                ImportExportLogResult.FailedToDeserializeConfigFile => "the deserialization of the config file has failed",
                _ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null),
            };
        }
    }
}
