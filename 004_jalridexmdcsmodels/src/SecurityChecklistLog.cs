/*
 * Builds audit log entries for actions on a storage's whole security checklist: verify, enable,
 * disable, or enable all items. CreateLog fills the common audit fields and a UTC timestamp, then
 * gets the message from GetDetails. GetDetails first branches on the result and then on whether
 * the action is EnableAllItems. The two helpers translate actions and results into phrases and
 * throw on unmapped values.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class SecurityChecklistLog : AuditLog
    {
        #region StaticMethods

        /// <summary>
        /// LogType is SecurityChecklistVerified for every action. The action and the outcome can
        /// only be told apart through the Details text.
        /// </summary>
        public static SecurityChecklistLog CreateLog(Storage storage, User user, AuditLogLevel auditLogLevel, SecurityChecklistAction action,
            SecurityChecklistLogResult result)
        {
            return new SecurityChecklistLog()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = auditLogLevel,
                Category = CategoryType.SecurityChecklist,
                LogType = LogType.SecurityChecklistVerified,
                Details = GetDetails(storage, user, action, result),
                TimeStamp = DateTime.UtcNow
            };
        }

        /// <summary>
        /// EnableAllItems gets its own sentences in every branch because GetPastTenseAction maps it
        /// to an empty string and cannot supply a verb for it.
        /// </summary>
        private static string GetDetails(Storage storage,User user, SecurityChecklistAction action, SecurityChecklistLogResult result)
        {
            switch (result)
            {
                case SecurityChecklistLogResult.Success:
                    if (action == SecurityChecklistAction.EnableAllItems)
                    {
                        return $"All security checklist items for storage {storage.Name} (Id: {storage.Id}) " +
                               $"were successfully enabled by {user.GetNiceName()}.";
                    }

                    return
                        $"Security checklist for storage {storage.Name} " +
                        $"(Id: {storage.Id}) was {GetPastTenseAction(action)} by {user.GetNiceName()}.";
                // This branch never reads storage.Name or storage.Id, which matches its reason
                // text saying the storage was not found or was not of type Amazon S3. The
                // non-EnableAllItems sentence here also leaves out the user.
                case SecurityChecklistLogResult.FailedToCheckStorage:
                    if (action == SecurityChecklistAction.EnableAllItems)
                    {
                        return $"All security checklist items for a storage " +
                               $"could not be enabled by {user.GetNiceName()} because {GetFailureReason(result)}.";
                    }

                    return $"A security checklist could not be {GetPastTenseAction(action)} because {GetFailureReason(result)}.";
                // This branch covers Failed and any other result value. Only Failed gets a
                // sentence here, because GetFailureReason throws for anything unmapped. For
                // example, Verify with Failed gives "Security checklist for storage N (Id: 5)
                // failed to be verified by X because there was a problem with the security
                // checklist or a communication error with the security checklist service."
                default:
                    return action == SecurityChecklistAction.EnableAllItems
                        ? $"All security checklist items from storage {storage.Name} (Id: {storage.Id}) " +
                          $"could not be enabled by {user.GetNiceName()} because {GetFailureReason(result)}."
                        : $"Security checklist for storage {storage.Name} " +
                          $"(Id: {storage.Id}) failed to be {GetPastTenseAction(action)} by {user.GetNiceName()} " +
                          "because "
                          + GetFailureReason(result) + ".";
            }
        }

        private static string GetPastTenseAction(SecurityChecklistAction action)
        {
            switch (action)
            {
                case SecurityChecklistAction.Verify:
                    return "verified";
                case SecurityChecklistAction.Enable:
                    return "enabled";
                case SecurityChecklistAction.Disable:
                    return "disabled";
                case SecurityChecklistAction.EnableAllItems:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        /// <summary>
        /// Success returns an empty string because GetDetails only builds a reason on its failure
        /// branches.
        /// </summary>
        private static string GetFailureReason(SecurityChecklistLogResult result)
        {
            switch (result)
            {
                case SecurityChecklistLogResult.Failed:
                    return "there was a problem with the security checklist or a communication error with the security checklist service";
                case SecurityChecklistLogResult.FailedToCheckStorage:
                    return "the corresponding storage could not be checked. " +
                           "It is either not found or not of type Amazon S3";
                case SecurityChecklistLogResult.Success:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result));
            }
        }
        #endregion
    }
}
