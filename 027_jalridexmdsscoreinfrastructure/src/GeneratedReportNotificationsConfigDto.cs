/*
 * Holds the switch and recipient kind for generated-report email notifications.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class GeneratedReportNotificationsConfigDto
{
    public bool IsEnabled { get; set; }
    public GeneratedReportNotificationsRecipientsTypeDto RecipientsType { get; set; }
}
