/*
 * Translates blocked-file notification settings between the DTO and model forms, in both
 * directions, with each method mirroring the other. Both methods accept a null input: IsEnabled
 * falls back to false and the recipients type to AllRegisteredUsers, so callers never get null
 * back. Any enum value outside the three named members throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Null configs turn into disabled flags with the recipients type's zero value, all registered users.
    /// </summary>
    internal static class BlockedFileNotificationsConfigConverter
    {
        /// <summary>
        /// For example, a DTO with IsEnabled true and RecipientsType FileOwner gives a model with
        /// IsEnabled true and FileOwner. An undefined number cast into the DTO enum hits the
        /// discard arm and throws.
        /// </summary>
        internal static BlockedFileNotificationsConfig ToBlockedFileNotificationsConfig(BlockedFileNotificationsConfigDto blockedFileNotificationsConfigDto)
        {
            return new BlockedFileNotificationsConfig
            {
                IsEnabled = blockedFileNotificationsConfigDto?.IsEnabled ?? false,
                RecipientsType = blockedFileNotificationsConfigDto?.RecipientsType switch
                {
                    null or BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers => BlockedFileNotificationsRecipientsType.AllRegisteredUsers,
                    BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers => BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers,
                    BlockedFileNotificationsRecipientsTypeDto.FileOwner => BlockedFileNotificationsRecipientsType.FileOwner,
                    _ => throw new ArgumentOutOfRangeException(nameof(BlockedFileNotificationsConfigDto.RecipientsType))
                }
            };
        }

        /// <summary>
        /// Same rule in reverse: a null model gives a disabled config for all registered users.
        /// </summary>
        internal static BlockedFileNotificationsConfigDto ToBlockedFileNotificationsConfigDto(BlockedFileNotificationsConfig blockedFileNotificationsConfig)
        {
            // The exception names the DTO's RecipientsType property even in this model-to-DTO
            // direction, so a message citing that property may come from either method.
            return new BlockedFileNotificationsConfigDto
            {
                IsEnabled = blockedFileNotificationsConfig?.IsEnabled ?? false,
                RecipientsType = blockedFileNotificationsConfig?.RecipientsType switch
                {
                    null or BlockedFileNotificationsRecipientsType.AllRegisteredUsers => BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers,
                    BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers => BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers,
                    BlockedFileNotificationsRecipientsType.FileOwner => BlockedFileNotificationsRecipientsTypeDto.FileOwner,
                    _ => throw new ArgumentOutOfRangeException(nameof(BlockedFileNotificationsConfigDto.RecipientsType))
                }
            };
        }
    }
}
