/*
 * Holds the enabled flag and scope for per-file scan notifications; the required modifier makes
 * both be set at construction.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class FileScannedNotificationConfigDto
{
    [Required(ErrorMessage = "IsEnabled cannot be null")]
    public required bool IsEnabled { get; set; }

    [Required(ErrorMessage = "NotificationScope cannot be null")]
    public required FileNotificationScope NotificationScope { get; set; }
}
