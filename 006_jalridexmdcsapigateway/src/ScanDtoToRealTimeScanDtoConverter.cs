using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Copies the shared scan fields and adds the real-time flag supplied by the caller.
    /// </summary>
    internal static class ScanDtoToRealTimeScanDtoConverter
    {
        /// <summary>
        /// Generates a new RealTimeScanDto object based on a ScanDto instance.
        /// </summary>
        /// <param name="scanDto"></param>
        /// <param name="isRealTimeEnabled"></param>
        /// <returns>New RealTimeScanDto object</returns>
        /// <remarks>
        /// This method is responsible for converting an object of type <see cref="ScanDto"/> to an object of type <see cref="RealTimeScanDto"/>
        /// This method exists to avoid having to add unnecessary fields in the <see cref="ScanDto"/>
        /// </remarks>
        public static RealTimeScanDto Convert(ScanDto scanDto, bool isRealTimeEnabled)
        {
            // Status, stats and sequence DTOs are passed by reference, so both DTOs share the same
            // instances.
            return new RealTimeScanDto
            {
                Id = scanDto.Id,
                Name = scanDto.Name,
                StartTime = scanDto.StartTime,
                StopTime = scanDto.StopTime,
                ScanType = scanDto.ScanType,
                ScanningState = scanDto.ScanningState,
                ScanStatusDto = scanDto.ScanStatusDto,
                ScanStatsDto = scanDto.ScanStatsDto,
                ScanSequenceDto = scanDto.ScanSequenceDto,
                IsRealTimeEnabled = isRealTimeEnabled
            };
        }
    }
}
