/*
 * Turns the result of sending an email notification into an audit entry logged under the System
 * user. CreateLog raises the level to Error when there were no recipients or when no address was
 * delivered. GetTemplateAndDetails starts the text with a per-type description from
 * EmailNotificationDetailsMap, optionally filled with a scan or file name, and then appends the
 * delivery outcome. The helper predicates compare AllRecipients with FailedToSendEmailAddresses,
 * and an address counts as delivered when it appears in the first list but not the second. Every
 * message writes its values straight into the text and passes no tokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class EmailNotificationLog : LogMessageDto
{
    /// <summary>
    /// Separates addresses in both the delivered list and the failed list.
    /// </summary>
    private const string EmailAddressSeparator = ", ";

    /// <summary>
    /// Selects which field of the send result fills {0}; None means the template has no placeholder
    /// and is returned unchanged.
    /// </summary>
    private enum ParameterType
    {
        None,
        ScanName,
        FileName,
    }

    private sealed record EmailNotificationTemplate(string Template, ParameterType ParameterType = ParameterType.None);

    /// <summary>
    /// A notification type that is missing from this map makes GetEmailNotificationsTypeDetails
    /// throw.
    /// </summary>
    private static readonly Dictionary<EmailNotificationLogType, EmailNotificationTemplate> EmailNotificationDetailsMap = new Dictionary<EmailNotificationLogType, EmailNotificationTemplate>
    {
        {
            EmailNotificationLogType.ReportGenerated,
            new EmailNotificationTemplate("Email notification that contains the scan {0} report", ParameterType.ScanName)
        },
        {
            EmailNotificationLogType.NewUserRegistered,
            new EmailNotificationTemplate("Email notification for the new registered user")
        },
        {
            EmailNotificationLogType.NewUserRequestProcessed,
            new EmailNotificationTemplate("Email notification after user request was processed")
        },
        {
            EmailNotificationLogType.ResetPassword,
            new EmailNotificationTemplate("Email notification that contains the password reset details")
        },
        {
            EmailNotificationLogType.ResetPasswordCompleted,
            new EmailNotificationTemplate("Email confirmation after password reset")
        },
        {
            EmailNotificationLogType.BlockedFile,
            new EmailNotificationTemplate("Email notification for blocked file {0}", ParameterType.FileName)
        },
        {
            EmailNotificationLogType.UpdatedUser,
            new EmailNotificationTemplate("Email confirmation after user update")
        },
        {
            EmailNotificationLogType.GenericTemplate,
            new EmailNotificationTemplate("Email notification")
        },
    };

    public static EmailNotificationLog CreateLog(EmailNotificationLogType emailNotificationLogType, SendNotificationResult sendNotificationResult, AuditLogLevel auditLogLevel)
    {
        return new EmailNotificationLog
        {
            UserId = "System",
            UserName = "System",
            LogAuditLogLevel = RecipientListIsEmpty(sendNotificationResult) || HasOnlyFailedToSendEmailAddresses(sendNotificationResult) ? AuditLogLevel.Error : auditLogLevel,
            Category = CategoryType.Notifications,
            LogType = LogType.Notifications,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(emailNotificationLogType, sendNotificationResult)
        };
    }
    private static string GetEmailNotificationsTypeDetails(EmailNotificationLogType emailNotificationLogType, SendNotificationResult sendNotificationResult)
    {
        // An unmapped type throws instead of producing an entry without a description.
        if (!EmailNotificationDetailsMap.TryGetValue(emailNotificationLogType, out var template))
        {
            throw new ArgumentOutOfRangeException(nameof(emailNotificationLogType));
        }

        if (template.ParameterType == ParameterType.None)
        {
            return template.Template;
        }

        // A missing scan or file name is replaced with empty text, so the sentence ends at the
        // placeholder's position.
        var parameter = template.ParameterType switch
        {
            ParameterType.ScanName => sendNotificationResult.ScanName ?? string.Empty,
            ParameterType.FileName => sendNotificationResult.FileName ?? string.Empty,
            _ => string.Empty,
        };

        // InvariantCulture prevents the current culture from affecting the formatting.
        return string.Format(CultureInfo.InvariantCulture, template.Template, parameter);
    }

    private static LogTemplate GetTemplateAndDetails(EmailNotificationLogType emailNotificationLogType, SendNotificationResult sendNotificationResult)
    {
        var emailNotificationTypeDetails = GetEmailNotificationsTypeDetails(emailNotificationLogType, sendNotificationResult);

        // The empty-recipient case is checked first, because the address-based branches below
        // would otherwise have nothing to list.
        if (RecipientListIsEmpty(sendNotificationResult))
        {
            return new LogTemplate
            {
                Template = emailNotificationTypeDetails + $" could not be sent. The recipient could not be found.",
                Tokens = []
            };
        }

        // Computed once here and reused by both the all-failed branch and the partial-failure
        // branch below.
        var failedAddresses = string.Empty;

        if (HasFailedToSendEmailAddresses(sendNotificationResult))
        {
            failedAddresses = "could not be sent to: " + string.Join(EmailAddressSeparator, sendNotificationResult.FailedToSendEmailAddresses);
        }

        // For example, recipients a and b that both failed give "<description> could not be sent
        // to: a, b".
        if (HasOnlyFailedToSendEmailAddresses(sendNotificationResult))
        {
            return new LogTemplate
            {
                Template = emailNotificationTypeDetails + $" {failedAddresses}",
                Tokens = []
            };
        }

        // For example, recipients a, b and c with b failed give "<description> was sent to: a, c",
        // followed below by " Email could not be sent to: b".
        var logTemplate = emailNotificationTypeDetails + " was sent to: " + string.Join(EmailAddressSeparator, GetSuccessfullySentAddresses(sendNotificationResult));

        if (HasFailedToSendEmailAddresses(sendNotificationResult))
        {
            return new LogTemplate
            {
                Template = logTemplate + $" Email {failedAddresses}",
                Tokens = []
            };
        }

        return new LogTemplate { Template = logTemplate, Tokens = [] };
    }

    private static bool RecipientListIsEmpty(SendNotificationResult sendNotificationResult)
    {
        return !sendNotificationResult.AllRecipients.Any();
    }

    private static bool HasOnlyFailedToSendEmailAddresses(SendNotificationResult sendNotificationResult)
    {
        // This is true only when some address failed and no address remained after removing the
        // failed ones from the recipients.
        return HasFailedToSendEmailAddresses(sendNotificationResult) && !GetSuccessfullySentAddresses(sendNotificationResult).Any();
    }

    private static bool HasFailedToSendEmailAddresses(SendNotificationResult sendNotificationResult)
    {
        return sendNotificationResult.FailedToSendEmailAddresses.Any();
    }

    private static IEnumerable<string> GetSuccessfullySentAddresses(SendNotificationResult sendNotificationResult)
    {
        // Enumerable.Except returns distinct elements lazily, so a recipient listed twice appears
        // once, and the result is recomputed each time it is enumerated.
        return sendNotificationResult.AllRecipients.Except(sendNotificationResult.FailedToSendEmailAddresses);
    }
}
