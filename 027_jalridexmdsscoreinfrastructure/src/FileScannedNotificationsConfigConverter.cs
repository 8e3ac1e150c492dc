namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// File scanned notifications configuration converter.
/// </summary>
public static class FileScannedNotificationsConfigConverter
{
	/// <summary>
	/// Converts file scanned notifications configuration from data transfer object (<see cref="FileScannedNotificationConfigDto" />) to file scanned notifications configuration data model (<see cref="FileScannedNotificationConfig" />).
	/// </summary>
	/// <param name="fileScannedNotificationConfigDto">File scanned notifications configuration in form of data transfer object.</param>
	/// <returns>File scanned notifications configuration data model.</returns>
	public static FileScannedNotificationConfig ToFileScannedNotificationConfig(
		FileScannedNotificationConfigDto fileScannedNotificationConfigDto)
	{
		// A null DTO yields a disabled config scoped to blocked files only. Otherwise the scope is
		// copied unchanged, since both sides use the same FileNotificationScope type.
		return fileScannedNotificationConfigDto is not null
			? new FileScannedNotificationConfig
			{
				IsEnabled = fileScannedNotificationConfigDto.IsEnabled,
				NotificationScope = fileScannedNotificationConfigDto.NotificationScope
			}
			: new FileScannedNotificationConfig
			{
				IsEnabled = false,
				NotificationScope = FileNotificationScope.BlockedFilesOnly
			};
	}

	/// <summary>
	/// Converts file scanned notifications configuration from data model (<see cref="FileScannedNotificationConfig" />) to file scanned notifications configuration data transfer object (<see cref="FileScannedNotificationConfigDto" />).
	/// </summary>
	/// <param name="fileScannedNotificationConfig">File scanned notifications configuration in form of data model.</param>
	/// <returns>File scanned notifications configuration data transfer object.</returns>
	public static FileScannedNotificationConfigDto ToFileScannedNotificationConfigDto(
		FileScannedNotificationConfig fileScannedNotificationConfig)
	{
		// This uses the same disabled, blocked-files-only default as the inbound direction, so a
		// null on either side converts to identical settings.
		return fileScannedNotificationConfig is not null
			? new FileScannedNotificationConfigDto
			{
				IsEnabled = fileScannedNotificationConfig.IsEnabled,
				NotificationScope = fileScannedNotificationConfig.NotificationScope
			}
			: new FileScannedNotificationConfigDto
			{
				IsEnabled = false,
				NotificationScope = FileNotificationScope.BlockedFilesOnly
			};
	}
}
