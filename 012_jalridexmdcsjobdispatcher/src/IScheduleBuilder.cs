/*
 * Maps a ScheduledScanDto to Quartz's own IScheduleBuilder, which is fully qualified because this
 * interface has the same name.
 */
using Quartz;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

internal interface IScheduleBuilder
{
    Quartz.IScheduleBuilder BuildSchedule(ScheduledScanDto scanSchedule);
}
