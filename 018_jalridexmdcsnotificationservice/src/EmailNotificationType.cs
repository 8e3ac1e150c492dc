/*
 * Kinds of email the notification service sends. The last two names are aliases that reuse
 * existing values.
 */
namespace jalridex.mdcs.notification.service;

public enum EmailNotificationType
{
    ReportGenerated,
    NewUserRegistered,
    NewUserRequestProcessed,
    ResetPassword,
    ResetPasswordCompleted,
    BlockedFile,
    UpdatedUser,
    NewUserRequest = NewUserRegistered,
    ProcessedUserRequest = NewUserRequestProcessed
}
