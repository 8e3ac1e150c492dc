namespace jalridex.mdcs.models;

/// <summary>
/// Notification setting changes that get logged: enable, disable or update.
/// </summary>
public enum NotificationLogAction
{
    Enable,
    Disable,
    Update
}
