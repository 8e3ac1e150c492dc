/*
 * Returns the notification configuration as a REST response, carrying the three optional sections
 * without an Id.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class NotificationsConfigDto : RestResponse
{
    public EmailNotificationsConfigDto? EmailNotificationsConfig { get; set; }

    public WebhookNotificationsConfigDto? WebhookNotificationsConfig { get; set; }

    public RabbitMqNotificationsConfigDto? RabbitMqNotificationsConfig { get; set; }
}
