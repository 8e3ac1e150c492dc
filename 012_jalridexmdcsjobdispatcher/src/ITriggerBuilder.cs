/*
 * Builds a Quartz trigger from a schedule builder, the scan schedule and one weekday.
 */
using Quartz;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

internal interface ITriggerBuilder
{
    ITrigger Build(Quartz.IScheduleBuilder scheduleBuilder, ScheduledScanDto scanSchedule, DayOfWeek dayOfWeek);
}
