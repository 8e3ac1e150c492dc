/*
 * Webhook event kind: scan completed or file scanned.
 */
namespace jalridex.mdss.core.infrastructure;

public enum WebhookNotificationLogType
{
    ScanCompleted,
    FileScanned,
}
