/*
 * Kinds of email notification recorded in logs, from generated reports to password resets.
 */
namespace jalridex.mdss.core.infrastructure;

public enum EmailNotificationLogType
{
    ReportGenerated,
    NewUserRegistered,
    NewUserRequestProcessed,
    ResetPassword,
    ResetPasswordCompleted,
    BlockedFile,
    UpdatedUser,
    GenericTemplate,
}
