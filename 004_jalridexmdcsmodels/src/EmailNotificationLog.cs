/*
 * Builds system-raised audit entries that describe the outcome of sending an email notification.
 * The level is forced to Error when there were no recipients or every recipient failed; otherwise
 * it comes from the caller. GetLogDetails builds a sentence from the notification type text and
 * from the split of AllRecipients into failed and successful addresses. The successful addresses
 * are the recipients that are not in the failed list.
 */
namespace jalridex.mdcs.models;

public sealed class EmailNotificationLog : AuditLog
{
    private const string EmailAddressSeparator = ", ";
    
    public static EmailNotificationLog CreateLog(EmailNotificationLogType emailNotificationLogType,
        SendNotificationResult sendNotificationResult,
        AuditLogLevel auditLogLevel)
    {
        return new EmailNotificationLog
        {
            UserId = System,
            UserName = System,
            LogAuditLogLevel = RecipientListIsEmpty(sendNotificationResult) ||
                               HasOnlyFailedToSendEmailAddresses(sendNotificationResult)
                ? AuditLogLevel.Error
                : auditLogLevel,
            Category = CategoryType.Notifications,
            LogType = LogType.Notifications,
            Details = GetLogDetails(emailNotificationLogType, sendNotificationResult),
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetEmailNotificationsTypeDetails(EmailNotificationLogType emailNotificationLogType, SendNotificationResult sendNotificationResult)
    {
        return emailNotificationLogType switch
        {
            EmailNotificationLogType.ReportGenerated => "Email notification that contains the scan " + (sendNotificationResult.ScanName ?? string.Empty) + " report",
            EmailNotificationLogType.NewUserRegistered => "Email notification for the new registered user",
            EmailNotificationLogType.NewUserRequestProcessed => "Email notification after user request processed",
            EmailNotificationLogType.ResetPassword => "Email notification that contains the password reset details",            
            EmailNotificationLogType.ResetPasswordCompleted => "Email confirmation after password reset",            
            EmailNotificationLogType.BlockedFile => "Email notification for blocked file " + (sendNotificationResult.FileName ?? string.Empty),
            EmailNotificationLogType.UpdatedUser => "Email confirmation after user update",
            _ => throw new ArgumentOutOfRangeException(nameof(emailNotificationLogType))
        };
    }

    private static string GetLogDetails(EmailNotificationLogType emailNotificationLogType, SendNotificationResult sendNotificationResult)
    {
        var notificationsTypeDetails = GetEmailNotificationsTypeDetails(emailNotificationLogType, sendNotificationResult);
        // An empty recipient list is checked first, so it never reaches the failure or success
        // wording.
        if (RecipientListIsEmpty(sendNotificationResult))
        {
            return notificationsTypeDetails + " could not be sent. The recipient could not be found.";
        }

        var failedToSendEmailAddresses = string.Empty;
        if (HasFailedToSendEmailAddresses(sendNotificationResult))
        {
            failedToSendEmailAddresses = "could not be sent to: " +
                                         string.Join(EmailAddressSeparator,
                                             sendNotificationResult.FailedToSendEmailAddresses) + ".";
        }
        
        // When every recipient failed, for example with recipients {a, b} and both failed, the
        // result is "<type> could not be sent to: a, b."
        if (HasOnlyFailedToSendEmailAddresses(sendNotificationResult))
        {
            return notificationsTypeDetails + " " + failedToSendEmailAddresses;
        }
        
        var sentToEmailAddresses = notificationsTypeDetails + " was sent to: " +
                                   string.Join(EmailAddressSeparator,
                                       GetSuccessfullySentAddresses(sendNotificationResult));
        
        if (HasFailedToSendEmailAddresses(sendNotificationResult))
        {
            // Mixed outcome: recipients {a, b, c} with b failed give "<type> was sent to: a, c.
            // Email could not be sent to: b."
            return sentToEmailAddresses + ". Email " + failedToSendEmailAddresses;
        }

        return sentToEmailAddresses + ".";
    }

    private static bool RecipientListIsEmpty(SendNotificationResult sendNotificationResult)
    {
        return !sendNotificationResult.AllRecipients.Any();
    }

    private static bool HasOnlyFailedToSendEmailAddresses(SendNotificationResult sendNotificationResult)
    {
        return HasFailedToSendEmailAddresses(sendNotificationResult) &&
               !GetSuccessfullySentAddresses(sendNotificationResult).Any();
    }

    private static bool HasFailedToSendEmailAddresses(SendNotificationResult sendNotificationResult)
    {
        // Failed addresses need not be in AllRecipients. An address that is not still appears in
        // the failure text but does not shrink the successful set.
        return sendNotificationResult.FailedToSendEmailAddresses.Any();
    }

    private static IEnumerable<string> GetSuccessfullySentAddresses(SendNotificationResult sendNotificationResult)
    {
        // Except uses default string equality and also removes duplicates, so a recipient listed
        // twice appears once. Addresses that differ only in case are treated as different.
        return sendNotificationResult.AllRecipients.Except(sendNotificationResult.FailedToSendEmailAddresses);
    }
}
