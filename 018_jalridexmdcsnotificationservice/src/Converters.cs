/*
 * Two internal mapping helpers. One turns the service's EmailNotificationType into the
 * infrastructure's log type, and the other copies an SmtpRpcMessage into the Smtp settings model.
 */
using jalridex.mdcs.models;
using jalridex.mdss.eventbus;
using EmailNotificationLogType = jalridex.mdss.core.infrastructure.EmailNotificationLogType;

namespace jalridex.mdcs.notification.service;

internal static class EmailNotificationTypeToEmailNotificationLogTypeConverter
{
    /// <summary>
    /// The mapping goes by member, and any value outside the seven listed, such as an undefined
    /// integer cast to the enum, throws ArgumentOutOfRangeException. The aliases NewUserRequest and
    /// ProcessedUserRequest share values with NewUserRegistered and NewUserRequestProcessed, so
    /// they take those arms.
    /// </summary>
    public static EmailNotificationLogType Convert(EmailNotificationType type) => type switch
    {
        EmailNotificationType.ReportGenerated => EmailNotificationLogType.ReportGenerated,
        EmailNotificationType.NewUserRegistered => EmailNotificationLogType.NewUserRegistered,
        EmailNotificationType.NewUserRequestProcessed => EmailNotificationLogType.NewUserRequestProcessed,
        EmailNotificationType.ResetPassword => EmailNotificationLogType.ResetPassword,
        EmailNotificationType.ResetPasswordCompleted => EmailNotificationLogType.ResetPasswordCompleted,
        EmailNotificationType.BlockedFile => EmailNotificationLogType.BlockedFile,
        EmailNotificationType.UpdatedUser => EmailNotificationLogType.UpdatedUser,
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };
}

internal static class SmtpRpcMessageToSmtpConverter
{
    /// <summary>
    /// Copies the fields one to one, including Password as received. SecureSocketOption is
    /// converted by a numeric cast, so each message value becomes the Smtp enum member that has the
    /// same underlying number.
    /// </summary>
    public static Smtp ConvertToSmtp(SmtpRpcMessage message) => new()
    {
        Host = message.Host,
        BaseUrl = message.BaseUrl,
        Port = message.Port,
        SenderAddress = message.SenderAddress,
        SenderName = message.SenderName,
        Domain = message.Domain,
        Username = message.Username,
        Password = message.Password,
        SecureSocketOption = (SecureSocketOption)message.SecureSocketOption,
        IgnoreCertWarnings = message.IgnoreCertWarnings,
        IsSmtpEnabled = message.IsSmtpEnabled
    };
}
