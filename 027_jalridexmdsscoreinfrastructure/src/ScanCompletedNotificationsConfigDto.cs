/*
 * Holds the required enabled flag for scan-completed webhook notifications.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class ScanCompletedNotificationsConfigDto
{
    [Required(ErrorMessage = "IsEnabled cannot be null")]
    public required bool IsEnabled { get; set; }
}
