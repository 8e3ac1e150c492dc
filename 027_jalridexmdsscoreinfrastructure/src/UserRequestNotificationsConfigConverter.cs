namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// User request notifications configuration converter.
/// </summary>
public static class UserRequestNotificationsConfigConverter
{
	/// <summary>
	/// Converts user request notifications configuration from data transfer object (<see cref="UserRequestNotificationsConfigDto" />) to user request notifications configuration data model (<see cref="UserRequestNotificationsConfig" />).
	/// </summary>
	/// <param name="userRequestNotificationsConfigDto">User request notifications configuration in form of data transfer object.</param>
	/// <returns>User request notifications configuration data model.</returns>
	public static UserRequestNotificationsConfig ToUserRequestNotificationsConfig(
		UserRequestNotificationsConfigDto userRequestNotificationsConfigDto)
	{
		// Only IsEnabled is carried over; a null DTO yields a disabled config.
		return new UserRequestNotificationsConfig
		{
			IsEnabled = userRequestNotificationsConfigDto?.IsEnabled ?? false
		};
	}

	/// <summary>
	/// Converts user request notifications configuration from data model (<see cref="NotificationsConfigBase" />) to user request notifications configuration data transfer object (<see cref="UserRequestNotificationsConfigDto" />).
	/// </summary>
	/// <param name="userRequestNotificationsConfig">User request notifications configuration in form of data model.</param>
	/// <returns>User request notifications configuration data transfer object.</returns>
	public static UserRequestNotificationsConfigDto ToUserRequestNotificationsConfigDto(
		NotificationsConfigBase? userRequestNotificationsConfig)
	{
		// This accepts any NotificationsConfigBase and reads only IsEnabled; null maps to
		// disabled.
		return new UserRequestNotificationsConfigDto
		{
			IsEnabled = userRequestNotificationsConfig?.IsEnabled ?? false
		};
	}
}
