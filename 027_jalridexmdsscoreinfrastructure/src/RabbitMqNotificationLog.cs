/*
 * Builds a notification audit entry for a RabbitMQ send, attributed to "System". CreateLog fixes
 * the category and log type and takes the level from the caller, while GetTemplateAndDetails picks
 * the success or failure wording from IsSuccessful.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class RabbitMqNotificationLog : LogMessageDto
{
    public static RabbitMqNotificationLog CreateLog(SendWebhookNotificationResult sendWebhookNotificationResult, AuditLogLevel auditLogLevel)
    {
        return new RabbitMqNotificationLog
        {
            UserId = "System",
            UserName = "System",
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.Notifications,
            LogType = LogType.Notifications,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(sendWebhookNotificationResult),
        };
    }

    /// <summary>
    /// Only IsSuccessful chooses the wording; the audit level passed to CreateLog is not consulted,
    /// so a failure logged at Info still reads as a failure.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        return sendWebhookNotificationResult.IsSuccessful
            ? GetSuccessfulNotificationTemplateAndDetails(sendWebhookNotificationResult)
            : GetUnsuccessfulNotificationTemplateAndDetails(sendWebhookNotificationResult);
    }

    /// <summary>
    /// A null FileName becomes an empty string so the {FileName} placeholder always has a token;
    /// the failure template below does the same.
    /// </summary>
    private static LogTemplate GetSuccessfulNotificationTemplateAndDetails(SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        return new()
        {
            Template = "RabbitMQ notification for scanned file {FileName} was successfully sent",
            Tokens = [sendWebhookNotificationResult.FileName ?? string.Empty],
        };
    }

    private static LogTemplate GetUnsuccessfulNotificationTemplateAndDetails(SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        return new()
        {
            Template = "Failed to send RabbitMQ notification for scanned file {FileName}",
            Tokens = [sendWebhookNotificationResult.FileName ?? string.Empty],
        };
    }
}
