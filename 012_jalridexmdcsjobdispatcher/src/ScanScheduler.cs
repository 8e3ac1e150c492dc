using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Spi;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Keeps the Quartz jobs of the scan schedules. Each job is keyed "{scheduleId} {day or recurrence type} {tenantId}",
/// the form ScheduledScansJob reads back; a weekly schedule has one job per day of week.
/// </summary>
internal sealed class ScanScheduler(
    IEventBusService eventBusService,
    IScheduler scheduler,
    IJobFactory jobFactory,
    IScheduleBuilder scheduleBuilder,
    ITriggerBuilder triggerBuilder,
    IMediator mediator) : IScanScheduler
{
    /// <summary>
    /// Starts Quartz, then schedules the stored scan schedules of every tenant in the background, since
    /// the workflow service that holds them may answer late; a tenant whose schedules cannot be read is
    /// logged and skipped.
    /// </summary>
    public async Task Start(CancellationToken cancellationToken = default)
    {
        scheduler.JobFactory = jobFactory;
        await scheduler.Start(cancellationToken);
        _ = Task.Run(() => ScheduleStoredScanSchedules(cancellationToken), cancellationToken);
    }

    private async Task ScheduleStoredScanSchedules(CancellationToken cancellationToken)
    {
        foreach (var tenantId in await GetTenantIds(cancellationToken))
        {
            try
            {
                var response = await eventBusService.PublishGetScheduledScanQueryDbRpcEvent(new ScheduledScanDbQueryEvent
                {
                    QueryToCall = GetScanQueryToCall.GetByEventFilter,
                    TenantId = tenantId
                }, cancellationToken);
                if (response.Result != RpcResponse.ResultType.Success || response.ScheduledScans == null)
                {
                    Log.Error("Failed to read the scan schedules of tenant {TenantId}", tenantId);
                    continue;
                }

                foreach (var scanSchedule in response.ScheduledScans)
                {
                    await Schedule(scanSchedule, tenantId, cancellationToken);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to schedule the scan schedules of tenant {TenantId}", tenantId);
            }
        }
    }

    /// <summary>
    /// Replaces the Quartz jobs of one schedule with jobs built from its stored state; a schedule that
    /// no longer exists is only removed.
    /// </summary>
    public async Task AddScanSchedule(string scanScheduleId, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = await eventBusService.PublishGetScheduledScanQueryDbRpcEvent(new ScheduledScanDbQueryEvent
        {
            QueryToCall = GetScanQueryToCall.GetById,
            Filter = new GetScheduledScanEventFilter { ScheduledScanId = [scanScheduleId] },
            TenantId = tenantId
        }, cancellationToken);

        await RemoveSchedule(scanScheduleId, tenantId, cancellationToken);

        var scanSchedule = response.ScheduledScans?.FirstOrDefault();
        if (response.Result != RpcResponse.ResultType.Success || scanSchedule == null)
        {
            Log.Warning("Scan schedule {ScanScheduleId} not found; nothing scheduled", scanScheduleId);
            return;
        }

        await Schedule(scanSchedule, tenantId, cancellationToken);
    }

    /// <summary>
    /// Takes a schedule id or the key name of one of its jobs, and deletes every job of that schedule.
    /// </summary>
    public async Task RemoveSchedule(string scanScheduleId, string tenantId, CancellationToken cancellationToken = default)
    {
        var id = scanScheduleId.Split(' ')[0];
        var keys = await scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup(), cancellationToken);
        var scheduleKeys = keys.Where(k => k.Name.StartsWith(id + " ", StringComparison.Ordinal) &&
                                           k.Name.EndsWith(" " + tenantId, StringComparison.Ordinal)).ToList();
        if (scheduleKeys.Count > 0)
        {
            await scheduler.DeleteJobs(scheduleKeys, cancellationToken);
            Log.Information("Removed scan schedule {ScanScheduleId} from the scheduler", id);
        }
    }

    private async Task Schedule(ScheduledScanDto scanSchedule, string tenantId, CancellationToken cancellationToken)
    {
        var pattern = scanSchedule.RecurrencePattern;
        var days = pattern.Type == RecurrencePatternDto.RecurrencePatternType.Weekly && pattern.WeeklyRecurrence != null
            ? pattern.WeeklyRecurrence.DaysOfWeek.Select(d => (d, d.ToString()))
            : [(DateTime.UtcNow.DayOfWeek, pattern.Type.ToString())];

        foreach (var (day, keyPart) in days)
        {
            var job = JobBuilder.Create<ScheduledScansJob>()
                .WithIdentity($"{scanSchedule.Id} {keyPart} {tenantId}")
                .Build();
            var trigger = triggerBuilder.Build(scheduleBuilder.BuildSchedule(scanSchedule), scanSchedule, day);
            await scheduler.ScheduleJob(job, [trigger], replace: true, cancellationToken);
            Log.Information("Scheduled scan {ScanScheduleName} ({JobKey}) first fires at {FireTime}",
                scanSchedule.Name, job.Key.Name, trigger.GetNextFireTimeUtc() ?? trigger.StartTimeUtc);
        }
    }

    private async Task<IEnumerable<string>> GetTenantIds(CancellationToken cancellationToken)
    {
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            return [string.Empty];
        }

        var tenants = await mediator.Send(new GetTenantsQueryRequest(), cancellationToken);
        return tenants.Result == RestResponse.ResultType.Success && tenants.Tenants != null
            ? tenants.Tenants.Select(t => t.Id).ToList()
            : [];
    }
}
