namespace jalridex.mdcs.models;

/// <summary>
/// Kinds of email notification that get logged, such as reports, registrations, password resets and
/// blocked files.
/// </summary>
public enum EmailNotificationLogType
{
    ReportGenerated,
    NewUserRegistered,
    NewUserRequestProcessed,
    ResetPassword,
    ResetPasswordCompleted,
    BlockedFile,
    UpdatedUser
}
