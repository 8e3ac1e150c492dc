/*
 * Builds audit-log entries for configuration import and export. CreateLog copies the user's id and
 * name and stamps the time in UTC. It picks the log type from the action and passes message
 * building to GetTemplateAndDetails. A Success result gets Info level and a sentence listing which
 * configuration parts were included. Any other result gets Error level and a failure sentence with
 * a reason token. In both templates the tokens are listed in the same order as the braced
 * placeholders.
 */
using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class ImportExportLog : LogMessageDto {
        /// <summary>
        /// Shared status words used when writing the per-part inclusion text in the success
        /// message.
        /// </summary>
        private const string Included = "included";
        private const string NotIncluded = "not included";
        private const string PartiallyIncluded = "partially included";

        /// <summary>
        /// Both the level and the template depend only on whether result equals Success. An action
        /// that is neither Import nor Export throws ArgumentOutOfRangeException from
        /// GetLogTypeBasedOnAction, so no log object is returned.
        /// </summary>
        public static ImportExportLog CreateLog(ImportExportAction action, ImportExportOptions options, UserDto user, ImportExportLogResult result) {
            return new ImportExportLog {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = result == ImportExportLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
                Category = CategoryType.Settings,
                LogType = GetLogTypeBasedOnAction(action),
                TimeStamp = DateTime.UtcNow,
                LogTemplate = GetTemplateAndDetails(action, user, options, result),
            };
        }

        private static LogType GetLogTypeBasedOnAction(ImportExportAction action) {
            return action switch {
                ImportExportAction.Import => LogType.ConfigurationImported,
                ImportExportAction.Export => LogType.ConfigurationExported,
                _ => throw new ArgumentOutOfRangeException(nameof(action)),
            };
        }

        private static LogTemplate GetTemplateAndDetails(ImportExportAction action, UserDto user, ImportExportOptions options, ImportExportLogResult result) {
            // Any non-success value goes here. For example, Import with FailedWrongPassword gives
            // the tokens "imported", the user's display name and "the provided password is
            // incorrect".
            if (result != ImportExportLogResult.Success) {
                return new LogTemplate {
                    Template = "Configuration failed to be {Action} by {User} because {FailureReason}.",
                    Tokens = [
                        GetTextBasedOnAction(action),
                        user.GetNiceName(),
                        GetFailureReasonText(result),
                    ],
                };
            }

            // The inclusion details are written into the template text itself rather than passed
            // as tokens. The doubled braces keep {Action} and {User} as placeholders, so only two
            // tokens are needed.
            return new LogTemplate {
                Template = $"Configuration was {{Action}} by {{User}}. {GetImportExportAdditionalDetails(options)}",
                Tokens = [
                    GetTextBasedOnAction(action), user.GetNiceName(),
                ],
            };
        }


        /// <summary>
        /// License, SMTP, retention and users each map straight from their flag to included or not
        /// included. Notifications uses a three-way status instead.
        /// </summary>
        private static string GetImportExportAdditionalDetails(ImportExportOptions options) {
            return $"License was {(options.License ? Included : NotIncluded)}. " +
                   $"SMTP configuration was {(options.Smtp ? Included : NotIncluded)}. " +
                   $"Retention configuration was {(options.Retention ? Included : NotIncluded)}. " +
                   $"Notifications configuration was {GetNotificationsInclusionStatus(options)}. " +
                   $"Users were {(options.Users ? Included : NotIncluded)}";
        }

        /// <summary>
        /// The Notifications flag wins over the partial-failure flag. true/true gives "included",
        /// false/true gives "partially included" and false/false gives "not included".
        /// </summary>
        private static string GetNotificationsInclusionStatus(ImportExportOptions options) {
            var text = options.NotificationsPartialFailure ? PartiallyIncluded : NotIncluded;
            return options.Notifications ? Included : text;
        }

        private static string GetTextBasedOnAction(ImportExportAction action) {
            return action switch {
                ImportExportAction.Import => "imported",
                ImportExportAction.Export => "exported",
                _ => throw new ArgumentOutOfRangeException(nameof(action)),
            };
        }

        /// <summary>
        /// This is reached only for non-success results. Any result missing from this list throws
        /// instead of producing a reason.
        /// </summary>
        private static string GetFailureReasonText(ImportExportLogResult failureReason) {
            return failureReason switch {
                ImportExportLogResult.FailedToUpgradeConfigFile => "the configuration file could not be upgraded",
                ImportExportLogResult.FailedRequestBodyIsEmpty => "the configuration file is empty",
                ImportExportLogResult.FailedToActivateLicense => "the license could not be activated",
                ImportExportLogResult.FailedToDeserializeConfigFile => "the deserialization of the configuration file has failed",
                ImportExportLogResult.FailedOutdatedVersion => "the provided configuration file version is not supported",
                ImportExportLogResult.FailedInvalidConfigFile => "the configuration file has an invalid structure",
                ImportExportLogResult.FailedWrongPassword => "the provided password is incorrect",
                _ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null),
            };
        }
    }
}
