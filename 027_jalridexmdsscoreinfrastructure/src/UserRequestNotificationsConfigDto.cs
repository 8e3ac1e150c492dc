/*
 * Holds the enabled flag for user-request email notifications.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class UserRequestNotificationsConfigDto
{
    public bool IsEnabled { get; set; }
}
