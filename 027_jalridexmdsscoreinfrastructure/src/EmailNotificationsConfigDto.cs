/*
 * Groups the three optional email notification sections; the update comparison treats a null
 * section as unchanged.
 */
using System.Text.Json;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class EmailNotificationsConfigDto
{
    public GeneratedReportNotificationsConfigDto? GeneratedReportNotificationsConfig { get; set; }
    public UserRequestNotificationsConfigDto? UserRequestNotificationsConfig { get; set; }
    public BlockedFileNotificationsConfigDto? BlockedFileNotificationsConfig { get; set; }
}
