/*
 * Flattens a scan schedule into its DTO. The recurrence type becomes its enum name, and CreatedBy
 * stays null unless the creating user is supplied. RecurrencePattern must be non-null.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ScanScheduleToScanScheduleDtoConverter
    {
        internal static ScanScheduleDto Convert(ScanSchedule scanSchedule, User? scheduleUser = null)
        {
            return new ScanScheduleDto
            {
                Id = scanSchedule.Id,
                Name = scanSchedule.Name,
                Type = scanSchedule.RecurrencePattern.Type.ToString(),
                CreatedAt = scanSchedule.CreatedAt,
                NextScanTime = scanSchedule.NextScanTime,
                LastScanTime = scanSchedule.LastScanTime,
                RecurrencePatternDto = new RecurrencePatternDto(scanSchedule.RecurrencePattern),
                CreatedBy = scheduleUser?.FullName
            };
        }
    }
}
