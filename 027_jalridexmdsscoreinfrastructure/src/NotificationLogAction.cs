/*
 * Change made to a notification setting: enable, disable or update.
 */
namespace jalridex.mdss.core.infrastructure;

public enum NotificationLogAction
{
    Enable,
    Disable,
    Update,
}
