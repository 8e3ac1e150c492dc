/*
 * Builds audit log entries for user-account actions such as create, register, remove, update, role
 * update and password reset. Both CreateLog overloads first build the common fields in
 * InitializeUserLog and then set Details, so an unmapped action throws before any text is built.
 * The second overload names the acting user in the message. UserId and UserName always belong to
 * the affected user, not the actor.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class UserLog : AuditLog
    {
        #region StaticMethods

        public static UserLog CreateLog(UserLogAction action, User user, AuditLogLevel logAuditLogLevel)
        {
            var log = InitializeUserLog(action, user, logAuditLogLevel);

            log.Details = GetLogDetails(action, user, logAuditLogLevel);

            return log;
        }

        public static UserLog CreateLog(UserLogAction action, User user, User currentUser, AuditLogLevel logAuditLogLevel)
        {
            var log = InitializeUserLog(action, user, logAuditLogLevel);

            log.Details = GetLogDetails(action, user, logAuditLogLevel, currentUser);

            return log;
        }

        /// <summary>
        /// An Error level short-circuits to a plain "could not be" sentence and ignores
        /// currentUser. Otherwise the fragment from GetLogDetail sits between the user name and the
        /// verb. For example, Create with user "ann" and no currentUser gives "User ann was
        /// created."
        /// </summary>
        private static string GetLogDetails(UserLogAction action, User user,  AuditLogLevel logAuditLogLevel, User currentUser = null)
        {
            if (logAuditLogLevel == AuditLogLevel.Error)
            {
                return $"User {user.UserName} could not be {GetActionTextPastTense(action)}.";
            }

            var logDetails = GetLogDetail(action);
            var userDetails = $"User {user.UserName} {logDetails} {GetActionTextPastTense(action)}";
            // A null currentUser, whether it comes from the first overload's default or is passed
            // to the second overload, simply drops the "by" clause.
            return currentUser == null ? userDetails + "." : userDetails + " by " + currentUser.GetNiceName() + ".";
        }

        /// <summary>
        /// Only UpdateRole and ResetPassword get a possessive fragment. Every other action falls
        /// through to "was".
        /// </summary>
        private static string GetLogDetail(UserLogAction action)
        {
            switch (action)
            {
                case UserLogAction.UpdateRole:
                    return "'s role was ";
                case UserLogAction.ResetPassword:
                    return "'s password was ";
                default:
                    return "was";
            }
        }

        private static UserLog InitializeUserLog(UserLogAction action, User user, AuditLogLevel logAuditLogLevel)
        {
            return new UserLog()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = logAuditLogLevel,
                Category = CategoryType.Users,
                LogType = GetLogTypeBasedOnAction(action),
                TimeStamp = DateTime.UtcNow
            };
        }

        /// <summary>
        /// ResetPassword and Update share LogType.UserUpdated, so only the Details text
        /// distinguishes a password reset from a general update.
        /// </summary>
        private static LogType GetLogTypeBasedOnAction(UserLogAction action)
        {
            switch (action)
            {
                case UserLogAction.Create: return LogType.UserCreated;
                case UserLogAction.Register: return LogType.UserRegistered;
                case UserLogAction.Remove: return LogType.UserRemoved;
                case UserLogAction.UpdateRole: return LogType.UserRoleUpdated;
                case UserLogAction.Update: return LogType.UserUpdated;
                case UserLogAction.ResetPassword: return LogType.UserUpdated;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        /// <summary>
        /// UpdateRole and Update both read "updated". For role changes, the distinction comes from
        /// the fragment returned by GetLogDetail.
        /// </summary>
        private static string GetActionTextPastTense(UserLogAction action)
        {
            switch (action)
            {
                case UserLogAction.Create: return "created";
                case UserLogAction.Register: return "registered";
                case UserLogAction.UpdateRole: return "updated";
                case UserLogAction.Remove: return "removed";
                case UserLogAction.Update: return "updated";
                case UserLogAction.ResetPassword: return "reset";
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        #endregion
    }
}
