/*
 * Builds the notification audit entry for a webhook send, attributed to "System".
 * GetTemplateAndDetails first splits on IsSuccessful, and each branch then switches on the
 * notification kind. A completed scan is named by ScanName and a scanned file by FileName, and
 * either value falls back to an empty string when null. The audit level is whatever the caller
 * passes.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class WebhookNotificationLog : LogMessageDto
{
    public static WebhookNotificationLog CreateLog(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendWebhookNotificationResult, AuditLogLevel auditLogLevel)
    {
        return new WebhookNotificationLog
        {
            UserId = "System",
            UserName = "System",
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.Notifications,
            LogType = LogType.Notifications,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(webhookNotificationLogType, sendWebhookNotificationResult),
        };
    }
    
    /// <summary>
    /// The success flag only selects the wording and changes neither level nor log type, so the
    /// caller's level and this wording are set independently.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        return sendWebhookNotificationResult.IsSuccessful
            ? GetSuccessfulNotificationTemplateAndDetails(webhookNotificationLogType, sendWebhookNotificationResult)
            : GetUnsuccessfulNotificationTemplateAndDetails(webhookNotificationLogType, sendWebhookNotificationResult);
    }

    private static LogTemplate GetSuccessfulNotificationTemplateAndDetails(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        // Each kind fills its single placeholder from its own field: ScanCompleted reads ScanName
        // and ignores FileName, and FileScanned does the reverse. A kind outside these two throws,
        // whether or not the send succeeded.
        return webhookNotificationLogType switch
        {
            WebhookNotificationLogType.ScanCompleted => new()
            {
                Template = "Webhook notification for completion of scan {ScanName} was successfully sent",
                Tokens = [sendWebhookNotificationResult.ScanName ?? string.Empty],
            },
            WebhookNotificationLogType.FileScanned => new()
            {
                Template = "Webhook notification for scanned file {FileName} was successfully sent",
                Tokens = [sendWebhookNotificationResult.FileName ?? string.Empty],
            },
            _ => throw new ArgumentOutOfRangeException(nameof(webhookNotificationLogType)),
        };
    }

    private static LogTemplate GetUnsuccessfulNotificationTemplateAndDetails(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendWebhookNotificationResult)
    {
        // Mirrors the success switch with failure wording. Both switches must list the same kinds,
        // or a kind added to only one will still throw in the other.
        return webhookNotificationLogType switch
        {
            WebhookNotificationLogType.ScanCompleted => new()
            {
                Template = "Failed to send webhook notification for scan {ScanName}",
                Tokens = [sendWebhookNotificationResult.ScanName ?? string.Empty],
            },
            WebhookNotificationLogType.FileScanned => new()
            {
                Template = "Failed to send webhook notification for scanned file {FileName}",
                Tokens = [sendWebhookNotificationResult.FileName ?? string.Empty],
            },
            _ => throw new ArgumentOutOfRangeException(nameof(webhookNotificationLogType)),
        };
    }
}
