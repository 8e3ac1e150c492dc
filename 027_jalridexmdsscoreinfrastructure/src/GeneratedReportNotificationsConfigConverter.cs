namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Generated report notifications configuration converter.
/// </summary>
public static class GeneratedReportNotificationsConfigConverter
{
	/// <summary>
	/// Converts generated report notifications configuration from data transfer object (<see cref="GeneratedReportNotificationsConfigDto" />) to generated report notifications configuration data model (<see cref="GeneratedReportNotificationsConfig" />).
	/// </summary>
	/// <param name="generatedReportNotificationsConfigDto">Generated report notifications configuration in form of data transfer object.</param>
	/// <returns>Generated report notifications configuration data model.</returns>
	/// <exception cref="ArgumentException">If type of recipients is invalid.</exception>
	public static GeneratedReportNotificationsConfig ToGeneratedReportNotificationsConfig(
		GeneratedReportNotificationsConfigDto generatedReportNotificationsConfigDto)
	{
		// A null DTO gives a disabled config whose recipients are limited to the owner.
		var generatedReportNotificationsConfig = new GeneratedReportNotificationsConfig()
		{
			IsEnabled =
				generatedReportNotificationsConfigDto?.IsEnabled ?? false,
			RecipientsType = generatedReportNotificationsConfigDto?.RecipientsType switch
			{
				null or GeneratedReportNotificationsRecipientsTypeDto.OwnerOnly =>
					GeneratedReportNotificationsRecipientsType.OwnerOnly,
				GeneratedReportNotificationsRecipientsTypeDto.AllRegisteredUsers =>
					GeneratedReportNotificationsRecipientsType.AllRegisteredUsers,
				_ => throw new ArgumentException(
					nameof(GeneratedReportNotificationsConfig.RecipientsType)),
			}
		};
		return generatedReportNotificationsConfig;
	}

	/// <summary>
	/// Converts generated report notifications configuration from data model (<see cref="GeneratedReportNotificationsConfig" />) to generated report notifications configuration data transfer object (<see cref="GeneratedReportNotificationsConfigDto" />).
	/// </summary>
	/// <param name="generatedReportNotificationsConfig">Generated report notifications configuration in form of data model.</param>
	/// <returns>Generated report notifications configuration data transfer object.</returns>
	/// <exception cref="ArgumentException">If type of recipients is invalid.</exception>
	public static GeneratedReportNotificationsConfigDto ToGeneratedReportNotificationsConfigDto(
		GeneratedReportNotificationsConfig generatedReportNotificationsConfig)
	{
		// This is the reverse mapping with the same OwnerOnly default for a null input.
		var generatedReportNotificationsConfigDto = new GeneratedReportNotificationsConfigDto()
		{
			IsEnabled = generatedReportNotificationsConfig?.IsEnabled ?? false,
			RecipientsType = generatedReportNotificationsConfig?.RecipientsType switch
			{
				null or GeneratedReportNotificationsRecipientsType.OwnerOnly =>
					GeneratedReportNotificationsRecipientsTypeDto.OwnerOnly,
				GeneratedReportNotificationsRecipientsType.AllRegisteredUsers =>
					GeneratedReportNotificationsRecipientsTypeDto.AllRegisteredUsers,
				_ => throw new ArgumentException(
					nameof(GeneratedReportNotificationsConfigDto.RecipientsType)),
			}
		};
		return generatedReportNotificationsConfigDto;
	}
}
