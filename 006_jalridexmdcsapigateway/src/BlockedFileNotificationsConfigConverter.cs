using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Null configs turn into disabled flags, but the recipients type has no default.
    /// </summary>
    internal static class BlockedFileNotificationsConfigConverter
    {
        internal static BlockedFileNotificationsConfig ToBlockedFileNotificationsConfig(BlockedFileNotificationsConfigDto blockedFileNotificationsConfigDto)
        {
            return new BlockedFileNotificationsConfig
            {
                IsEnabled = blockedFileNotificationsConfigDto?.IsEnabled ?? false,
                RecipientsType = blockedFileNotificationsConfigDto?.RecipientsType switch
                {
                    BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers => BlockedFileNotificationsRecipientsType.AllRegisteredUsers,
                    BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers => BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers,
                    BlockedFileNotificationsRecipientsTypeDto.FileOwner => BlockedFileNotificationsRecipientsType.FileOwner,
                    _ => throw new ArgumentOutOfRangeException(nameof(BlockedFileNotificationsConfigDto.RecipientsType))
                }
            };
        }

        /// <summary>
        /// Same rule in reverse: a null model throws on RecipientsType even though IsEnabled would
        /// default to false.
        /// </summary>
        internal static BlockedFileNotificationsConfigDto ToBlockedFileNotificationsConfigDto(BlockedFileNotificationsConfig blockedFileNotificationsConfig)
        {
            return new BlockedFileNotificationsConfigDto
            {
                IsEnabled = blockedFileNotificationsConfig?.IsEnabled ?? false,
                RecipientsType = blockedFileNotificationsConfig?.RecipientsType switch
                {
                    BlockedFileNotificationsRecipientsType.AllRegisteredUsers => BlockedFileNotificationsRecipientsTypeDto.AllRegisteredUsers,
                    BlockedFileNotificationsRecipientsType.FileOwnerAndAllRegisteredUsers => BlockedFileNotificationsRecipientsTypeDto.FileOwnerAndAllRegisteredUsers,
                    BlockedFileNotificationsRecipientsType.FileOwner => BlockedFileNotificationsRecipientsTypeDto.FileOwner,
                    _ => throw new ArgumentOutOfRangeException(nameof(BlockedFileNotificationsConfigDto.RecipientsType))
                }
            };
        }
    }
}
