/*
 * Delivery channel for a notification: email, webhook or message queue.
 */
namespace jalridex.mdss.core.infrastructure;

public enum NotificationType
{
    Email,
    Webhook,
    RabbitMq,
}
