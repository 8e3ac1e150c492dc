/*
 * Holds one bus binding, for removing a scheduled job on the gateway_dispatcher direct exchange,
 * looked up by its event name.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

public static class JobDispatcherEvents
{
    public const string RemoveScheduleJobFromScheduler = "RemoveScheduleJobFromScheduler";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        [RemoveScheduleJobFromScheduler] = new EventBusOptions(
            "remove_schedule_job_from_scheduler_queue",
            "gateway_dispatcher",
            "direct",
            "remove_schedule_job_from_scheduler",
            new QueueOptions(),
            null
        ),
    };

    /// <summary>
    /// Any key other than RemoveScheduleJobFromScheduler throws KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
}   
