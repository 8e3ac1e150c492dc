namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Scan completed notifications configuration converter.
/// </summary>
public static class ScanCompletedNotificationsConfigConverter
{
	/// <summary>
	/// Converts scan completed notifications configuration from data transfer object (<see cref="ScanCompletedNotificationsConfigDto" />) to scan completed notifications configuration data model (<see cref="ScanCompletedNotificationsConfig" />).
	/// </summary>
	/// <param name="scanCompletedNotificationsConfigDto">Scan completed notifications configuration in form of data transfer object.</param>
	/// <returns>Scan completed notifications configuration data model.</returns>
	public static ScanCompletedNotificationsConfig ToScanCompletedNotificationsConfig(
		ScanCompletedNotificationsConfigDto scanCompletedNotificationsConfigDto)
	{
		// A null DTO converts to a config with notifications disabled, never to null.
		return scanCompletedNotificationsConfigDto is not null
			? new ScanCompletedNotificationsConfig
			{
				IsEnabled = scanCompletedNotificationsConfigDto.IsEnabled
			}
			: new ScanCompletedNotificationsConfig { IsEnabled = false };
	}

	/// <summary>
	/// Converts scan completed notifications configuration from data model (<see cref="ScanCompletedNotificationsConfig" />) to scan completed notifications configuration data transfer object (<see cref="ScanCompletedNotificationsConfigDto" />).
	/// </summary>
	/// <param name="scanCompletedNotificationsConfig">Scan completed notifications configuration in form of data model.</param>
	/// <returns>Scan completed notifications configuration data transfer object.</returns>
	public static ScanCompletedNotificationsConfigDto ToScanCompletedNotificationsConfigDto(
		ScanCompletedNotificationsConfig scanCompletedNotificationsConfig)
	{
		// The null default is symmetric with the DTO-to-model direction, so a missing config
		// round-trips as disabled.
		return scanCompletedNotificationsConfig is not null
			? new ScanCompletedNotificationsConfigDto
			{
				IsEnabled = scanCompletedNotificationsConfig.IsEnabled
			}
			: new ScanCompletedNotificationsConfigDto { IsEnabled = false };
	}
}
