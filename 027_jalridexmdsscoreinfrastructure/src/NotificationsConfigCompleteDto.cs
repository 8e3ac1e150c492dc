/*
 * Holds a full notification configuration record with its Id and the optional email, webhook and
 * RabbitMQ sections.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class NotificationsConfigCompleteDto
{
    public required string Id { get; set; }

    public EmailNotificationsConfigDto? EmailNotificationsConfig { get; set; }

    public WebhookNotificationsConfigDto? WebhookNotificationsConfig { get; set; }

    public RabbitMqNotificationsConfigDto? RabbitMqNotificationsConfig { get; set; }
}
