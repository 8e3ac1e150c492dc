/*
 * Builds audit log entries that record enabling or disabling one security checklist item on a
 * storage. CreateLog copies the acting user's id and name, fixes the category and log type, stamps
 * the entry with the current UTC time, and asks GetDetails for the message text. GetDetails writes
 * a success sentence or a failure sentence, and the small switch helpers turn each enum value into
 * an English phrase. The class holds no state, and any enum value without a mapping throws
 * ArgumentOutOfRangeException, so no log object is returned.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class SecurityChecklistItemLog : AuditLog
    {
        #region StaticMethods

        /// <summary>
        /// The same user is recorded as the log owner and named in the message text. Details is
        /// computed inside the object initializer, so if any helper throws, the exception leaves
        /// CreateLog and nothing is built.
        /// </summary>
        public static SecurityChecklistItemLog CreateLog(Storage storage, SecurityChecklistItemTitle itemTitle,
            SecurityChecklistItemAction itemAction, User user, AuditLogLevel auditLogLevel,
            SecurityChecklistItemLogResult result)
        {
            return new SecurityChecklistItemLog()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = auditLogLevel,
                Category = CategoryType.SecurityChecklist,
                LogType = LogType.SecurityChecklistItem,
                Details = GetDetails(storage, itemTitle, itemAction, user, result),
                TimeStamp = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Only the success sentence reads storage and itemTitle. The failure sentence names just
        /// the user and the reason, so storage is not dereferenced when the result is a failure.
        /// For example, Enable with StorageNotFound reads "User X failed to enable a security
        /// checklist item because the corresponding storage could not be found.", where X is the
        /// user's GetNiceName text.
        /// </summary>
        private static string GetDetails(Storage storage, SecurityChecklistItemTitle itemTitle,
            SecurityChecklistItemAction itemAction, User user, SecurityChecklistItemLogResult result)
        {
            if (result == SecurityChecklistItemLogResult.Success)
            {
                // GetAuditLogInfo supplies the storage description. Only this path calls
                // GetSecurityChecklistItemName and the past-tense helper.
                return $"Security checklist item ({GetSecurityChecklistItemName(itemTitle)}) for storage " +
                       $"{storage.GetAuditLogInfo()} was {GetActionTextPastTense(itemAction)} by {user.GetNiceName()}.";
            }

            return $"User {user.GetNiceName()} failed to {GetActionTextPresentTense(itemAction)} " +
                   $"a security checklist item because {GetFailureReason(result)}.";
        }

        /// <summary>
        /// This is reached only from the failure path of GetDetails, which is why Success maps to
        /// an empty string instead of a reason. A result value added later without a case here
        /// throws and stops the log from being created.
        /// </summary>
        private static string GetFailureReason(SecurityChecklistItemLogResult result)
        {
            switch (result)
            {
                case SecurityChecklistItemLogResult.CannotRetrieveItem:
                    return "the item could not be retrieved";
                case SecurityChecklistItemLogResult.StorageNotFound:
                    return "the corresponding storage could not be found";
                case SecurityChecklistItemLogResult.StorageNotOfTypeAmazonS3:
                    return "the corresponding storage is not of type Amazon S3";
                case SecurityChecklistItemLogResult.ChecklistNotFound:
                    return "the corresponding security checklist could not be found";
                case SecurityChecklistItemLogResult.ChecklistNotEnabled:
                    return "the corresponding security checklist is not enabled";
                case SecurityChecklistItemLogResult.Success:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result));
            }
        }

        /// <summary>
        /// Used only by the success sentence. Its wording and cases must stay aligned with
        /// GetActionTextPresentTense, which covers the same three actions.
        /// </summary>
        private static string GetActionTextPastTense(SecurityChecklistItemAction itemAction)
        {
            switch (itemAction)
            {
                case SecurityChecklistItemAction.Enable:
                    return "enabled";
                case SecurityChecklistItemAction.Disable:
                    return "disabled";
                case SecurityChecklistItemAction.ItemNotFound:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemAction));
            }
        }

        private static string GetActionTextPresentTense(SecurityChecklistItemAction itemAction)
        {
            switch (itemAction)
            {
                case SecurityChecklistItemAction.Enable:
                    return "enable";
                case SecurityChecklistItemAction.Disable:
                    return "disable";
                case SecurityChecklistItemAction.ItemNotFound:
                    // On the failure path, ItemNotFound is phrased as a generic "update" because
                    // there is no enable or disable verb to report.
                    return "update";
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemAction));
            }
        }

        /// <summary>
        /// These labels are the readable item names that appear in success messages. An unmapped
        /// title throws with the offending value attached, which makes the unknown value visible in
        /// the exception.
        /// </summary>
        private static string GetSecurityChecklistItemName(SecurityChecklistItemTitle securityChecklistItemTitle)
        {
            switch (securityChecklistItemTitle)
            {
                case SecurityChecklistItemTitle.AuthenticatedAccessToBuckets:
                    return "Authenticated access to buckets";
                case SecurityChecklistItemTitle.Https:
                    return "HTTPS (TLS) to access bucket data";
                case SecurityChecklistItemTitle.LeastPrivilege:
                    return "Least privilege access principle";
                case SecurityChecklistItemTitle.BucketVersion:
                    return "Bucket version";
                case SecurityChecklistItemTitle.ServerSideEncryption:
                    return "Server-side encryption";
                case SecurityChecklistItemTitle.BucketAccessLogging:
                    return "Bucket access logging";
                case SecurityChecklistItemTitle.DataReplication:
                    return "Cross-region data replication";
                case SecurityChecklistItemTitle.ObjectLocking:
                    return "S3 object locking";
                default:
                    throw new ArgumentOutOfRangeException(nameof(securityChecklistItemTitle), securityChecklistItemTitle, null);
            }
        }

        #endregion
    }
}
