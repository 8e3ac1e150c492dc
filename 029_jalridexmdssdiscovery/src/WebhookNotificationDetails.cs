/*
 * Abstract base for webhook payloads; derived types must set the notification type.
 */
namespace jalridex.mdss.discovery
{
    [Serializable]
    public abstract class WebhookNotificationDetails
    {
        public required WebhookNotificationType WebhookNotificationType { get; set; }
    }
}
