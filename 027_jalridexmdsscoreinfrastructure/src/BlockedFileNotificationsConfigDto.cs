/*
 * Holds the switch and recipient kind for blocked-file email notifications.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class BlockedFileNotificationsConfigDto
{
    public bool IsEnabled { get; set; }
    public BlockedFileNotificationsRecipientsTypeDto RecipientsType { get; set; }
}
