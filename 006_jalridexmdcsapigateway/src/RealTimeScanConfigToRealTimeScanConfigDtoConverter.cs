/*
 * Maps the domain real-time scan setting onto its DTO, one field at a time.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class RealTimeScanConfigToRealTimeScanConfigDtoConverter
    {
        public static RealTimeScanConfigDto Convert(RealTimeScanConfig realTimeScanConfig)
        {
            return new RealTimeScanConfigDto()
            {
                IsEnabled = realTimeScanConfig.IsEnabled,
                HandlingType = (RealTimeHandlingTypeDto)realTimeScanConfig.HandlingType,
            };
        }
    }
}
