/*
 * Converts scheduled scans between two forms. The transport form nests recurrence details in a
 * pattern object, while the stored entity holds them as flat nullable fields. Convert flattens the
 * pattern on the way in, and ConvertToDto rebuilds it through RecurrencePatternConverter on the
 * way out. Both sides must therefore agree on the numbering of recurrence types, which is cast by
 * value in each direction.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal static class ScanScheduleConverter
    {
        public static ScheduledScan Convert(this ScheduledScanDto scheduledScan)
        {
            // A null, empty or whitespace id is replaced with a new version 7 GUID, while a given
            // id is kept. The recurrence pattern must be present. Any detail object missing from
            // it leaves its flat fields null.
            return new ScheduledScan()
            {
                Id = string.IsNullOrWhiteSpace(scheduledScan.Id) ? Guid.CreateVersion7().ToString() : scheduledScan.Id,
                Name = scheduledScan.Name,
                StorageId = scheduledScan.StorageId,
                UserId = scheduledScan.UserId,
                CreatedAt = scheduledScan.CreatedAt,
                NextScanTime = scheduledScan.NextScanTime,
                LastScanTime = scheduledScan.LastScanTime,
                ScanPartition = scheduledScan.ScanPartition,
                WorkflowId = scheduledScan.WorkflowId,
                Priority = scheduledScan.Priority,
                AdditionalProperties = scheduledScan.AdditionalProperties,

                RecurrenceType = (jalridex.mdss.workflowmanager.service.RecurrencePatternType)scheduledScan.RecurrencePattern.Type,
                StartDate = scheduledScan.RecurrencePattern.StartDate,
                TimeToStart = scheduledScan.RecurrencePattern.TimeToStart,
                EveryNumberOfMinutes = scheduledScan.RecurrencePattern.MinutelyRecurrence?.EveryNumberOfMinutes,

                EveryNumberOfHours = scheduledScan.RecurrencePattern.HourlyRecurrence?.EveryNumberOfHours,
                EveryNumberOfDays = scheduledScan.RecurrencePattern.DailyRecurrence?.EveryNumberOfDays,
                EveryNumberOfWeeks = scheduledScan.RecurrencePattern.WeeklyRecurrence?.EveryNumberOfWeeks,
                DaysOfWeek = scheduledScan.RecurrencePattern.WeeklyRecurrence?.DaysOfWeek,
                EveryNumberOfMonths = scheduledScan.RecurrencePattern.MonthlyRecurrence?.EveryNumberOfMonths,
                DayOfMonth = scheduledScan.RecurrencePattern.MonthlyRecurrence?.DayOfMonth,
                AvoidConcurrentScheduleRuns = scheduledScan.RecurrencePattern.AvoidConcurrentScheduleRuns,
                TenantId = scheduledScan.TenantId
            };
        }

        public static ScheduledScanDto ConvertToDto(this ScheduledScan entity)
        {
            // A missing creation time is filled with the local current time at the moment of
            // conversion, so repeated reads of the same entity can report different values.
            // Rebuilding the pattern throws if the stored recurrence type is not a defined member.
            return new ScheduledScanDto
            {
                Id = entity.Id,
                Name = entity.Name,
                StorageId = entity.StorageId,
                UserId = entity.UserId,
                CreatedAt = entity.CreatedAt ?? DateTime.Now,
                NextScanTime = entity.NextScanTime,
                LastScanTime = entity.LastScanTime,
                ScanPartition = entity.ScanPartition,
                WorkflowId = entity.WorkflowId,
                RecurrencePattern = RecurrencePatternConverter.Convert(entity),
                Priority = entity.Priority,
                AdditionalProperties = entity.AdditionalProperties,
                TenantId = entity.TenantId
            };
        }
    }
}
