/*
 * Translates generated-report notification settings between DTO and model, in both directions,
 * with the same rules each way. A null input gives IsEnabled false and the OwnerOnly recipients
 * type. Only OwnerOnly and AllRegisteredUsers are mapped; any other enum value throws
 * ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class GeneratedReportNotificationsConfigConverter
    {
        /// <summary>
        /// A null-conditional read feeds the switch, so a null DTO reaches the null arm. For
        /// example, a DTO with IsEnabled true and AllRegisteredUsers maps across unchanged, while a
        /// number cast into the enum hits the discard arm.
        /// </summary>
        internal static GeneratedReportNotificationsConfig ToGeneratedReportNotificationsConfig(GeneratedReportNotificationsConfigDto generatedReportNotificationsConfigDto)
        {
            return new GeneratedReportNotificationsConfig
            {
                IsEnabled = generatedReportNotificationsConfigDto?.IsEnabled ?? false,
                RecipientsType = generatedReportNotificationsConfigDto?.RecipientsType switch
                {
                    null or GeneratedReportNotificationsRecipientsTypeDto.OwnerOnly => GeneratedReportNotificationsRecipientsType.OwnerOnly,
                    GeneratedReportNotificationsRecipientsTypeDto.AllRegisteredUsers => GeneratedReportNotificationsRecipientsType.AllRegisteredUsers,
                    _ => throw new ArgumentOutOfRangeException(nameof(GeneratedReportNotificationsConfigDto.RecipientsType))
                }
            };
        }

        /// <summary>
        /// Mirrors the method above. The default here is OwnerOnly, whereas the blocked-file
        /// converter defaults to AllRegisteredUsers.
        /// </summary>
        internal static GeneratedReportNotificationsConfigDto ToGeneratedReportNotificationsConfigDto(GeneratedReportNotificationsConfig generatedReportNotificationsConfig)
        {
            return new GeneratedReportNotificationsConfigDto
            {
                IsEnabled = generatedReportNotificationsConfig?.IsEnabled ?? false,
                RecipientsType = generatedReportNotificationsConfig?.RecipientsType switch
                {
                    null or GeneratedReportNotificationsRecipientsType.OwnerOnly => GeneratedReportNotificationsRecipientsTypeDto.OwnerOnly,
                    GeneratedReportNotificationsRecipientsType.AllRegisteredUsers => GeneratedReportNotificationsRecipientsTypeDto.AllRegisteredUsers,
                    _ => throw new ArgumentOutOfRangeException(nameof(GeneratedReportNotificationsConfigDto.RecipientsType))
                }
            };
        }
    }
}
