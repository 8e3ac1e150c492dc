/*
 * Copies the new-files scan setting to its DTO. HandlingType is cast by number, so both enums must
 * keep matching underlying values, and a null config throws.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class NewFilesScanConfigToNewFilesScanConfigDtoConverter
    {
        public static NewFilesScanConfigDto Convert(NewFilesScanConfig newFilesScanConfig)
        {
            return new NewFilesScanConfigDto
            {
                IsEnabled = newFilesScanConfig.IsEnabled,
                HandlingType = (NewFilesHandlingTypeDto)newFilesScanConfig.HandlingType
            };
        }
    }
}
