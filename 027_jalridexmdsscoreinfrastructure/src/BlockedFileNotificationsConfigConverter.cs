namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Blocked file notifications configuration converter.
/// </summary>
public static class BlockedFileNotificationsConfigConverter
{
	/// <summary>
	/// Converts blocked file notifications configuration from data transfer object (<see cref="BlockedFileNotificationsConfigDto" />) to blocked file notifications configuration data model (<see cref="BlockedFileNotificationsConfig" />).
	/// </summary>
	/// <param name="blockedFileNotificationsConfigDto">Blocked file notifications configuration in form of data transfer object.</param>
	/// <returns>Blocked file notifications configuration data model.</returns>
	/// <exception cref="ArgumentException">If type of recipients is invalid.</exception>
	public static BlockedFileNotificationsConfig ToBlockedFileNotificationsConfig(
		BlockedFileNotificationsConfigDto blockedFileNotificationsConfigDto)
	{
		// A null DTO maps to notifications disabled with the file owner as recipient, so callers
		// never get null back.
		var blockedFileNotificationsConfig = new BlockedFileNotificationsConfig()
		{
			IsEnabled =
				blockedFileNotificationsConfigDto?.IsEnabled ?? false,
			RecipientsType = blockedFileNotificationsConfigDto?.RecipientsType switch
			{
				null or BlockedFileNotificationsRecipientsTypeDto.FileOwner =>
					BlockedFileNotificationsRecipientsType.FileOwner,
				BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers =>
					BlockedFileNotificationsRecipientsType.AllRegisteredUsers,
				BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers =>
					BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers,
				_ => throw new ArgumentException(
					nameof(BlockedFileNotificationsConfig.RecipientsType)),
			}
		};
		return blockedFileNotificationsConfig;
	}

	/// <summary>
	/// Converts blocked file notifications configuration from data model (<see cref="BlockedFileNotificationsConfig" />) to blocked file notifications configuration data transfer object (<see cref="BlockedFileNotificationsConfigDto" />).
	/// </summary>
	/// <param name="blockedFileNotificationsConfig">Blocked file notifications configuration in form of data model.</param>
	/// <returns>Blocked file notifications configuration data transfer object.</returns>
	/// <exception cref="ArgumentException">If type of recipients is invalid.</exception>
	public static BlockedFileNotificationsConfigDto ToBlockedFileNotificationsConfigDto(
		BlockedFileNotificationsConfig blockedFileNotificationsConfig)
	{
		// This mirrors the DTO-to-model mapping, so the two directions round-trip for every
		// defined recipients type.
		var blockedFileNotificationsConfigDto = new BlockedFileNotificationsConfigDto()
		{
			IsEnabled = blockedFileNotificationsConfig?.IsEnabled ?? false,
			RecipientsType = blockedFileNotificationsConfig?.RecipientsType switch
			{
				null or BlockedFileNotificationsRecipientsType.FileOwner =>
					BlockedFileNotificationsRecipientsTypeDto.FileOwner,
				BlockedFileNotificationsRecipientsType.AllRegisteredUsers =>
					BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers,
				BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers =>
					BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers,
				_ => throw new ArgumentException(
					nameof(BlockedFileNotificationsConfigDto.RecipientsType)),
			}
		};
		return blockedFileNotificationsConfigDto;
	}
}
