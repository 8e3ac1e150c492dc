/*
 * Reports the outcome of updating one notification type, with an optional error key and message
 * alongside the status.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class NotificationTypeUpdateResult
{
    public enum UpdateStatus
    {
        Success,
        Failed,
        Skipped
    }

    public required NotificationType Type { get; init; }
    public required UpdateStatus Status { get; init; }
    public string? ErrorKey { get; init; }
    public string? ErrorMessage { get; init; }
}
