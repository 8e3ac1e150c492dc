/*
 * Converts user-request notification settings between DTO and model, in both directions, copying
 * only IsEnabled. A null input on either side yields a config with IsEnabled false rather than
 * null or an exception.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class UserRequestNotificationsConfigConverter
    {
        internal static UserRequestNotificationsConfig ToUserRequestNotificationsConfig(UserRequestNotificationsConfigDto userRequestNotificationsConfigDto)
        {
            return new UserRequestNotificationsConfig
            {
                IsEnabled = userRequestNotificationsConfigDto?.IsEnabled ?? false
            };
        }

        internal static UserRequestNotificationsConfigDto ToUserRequestNotificationsConfigDto(UserRequestNotificationsConfig userRequestNotificationsConfig)
        {
            return new UserRequestNotificationsConfigDto
            {
                IsEnabled = userRequestNotificationsConfig?.IsEnabled ?? false
            };
        }
    }
}
