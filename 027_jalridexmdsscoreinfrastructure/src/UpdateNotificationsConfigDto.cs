/*
 * Carries an update request with the optional email, webhook and RabbitMQ notification sections.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class UpdateNotificationsConfigDto
{
    public EmailNotificationsConfigDto? EmailNotificationsConfig { get; set; }

    public WebhookNotificationsConfigDto? WebhookNotificationsConfig { get; set; }

    public RabbitMqNotificationsConfigDto? RabbitMqNotificationsConfig { get; set; }
}
