/*
 * Quartz job that starts one run of a stored scan schedule. The job key's name carries the
 * schedule id at index 0 and the tenant id at index 2, and Execute uses them to load the schedule
 * over the event bus. If the schedule no longer exists, the job is removed from the scheduler.
 * Otherwise the job checks the cached license flag and an optional guard against overlapping runs,
 * then publishes a start-scan request. The next scan time is stored by
 * UpdateNextFireTimeForScheduleScan after a start, after a license refusal, or when the guard
 * finds a run still active. For weekly schedules it takes the earliest time across the per-day
 * jobs.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;
using Quartz;
using Quartz.Impl;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class ScheduledScansJob(IEventBusService eventBusService, ICacheServiceFactory cacheServiceFactory, IScanScheduleLogService _scanScheduleLogService, IScanScheduler onDemandScanScheduler) : Quartz.IJob, IDisposable
{
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IScanScheduleLogService _scanScheduleLog = _scanScheduleLogService;
    private readonly IScanScheduler _scanScheduler = onDemandScanScheduler;
    /// <summary>
    /// Index of the tenant in the space-separated job name: "s1 Monday t1" yields "t1", and "s1
    /// Monday " yields an empty tenant id.
    /// </summary>
    private const int JobNameTenantIndex = 2;
    /// <summary>
    /// Created once per job instance and reused for the license check.
    /// </summary>
    private readonly ICacheHashService _cacheHashService = cacheServiceFactory.CreateHashService();

    public async Task Execute(IJobExecutionContext context)
    {
        var jobDetailSplit = context.JobDetail.Key.Name.Split(" ");
        var scanScheduleResponse = await _eventBusService.PublishGetScheduledScanQueryDbRpcEvent(new ScheduledScanDbQueryEvent()
        {
            Filter = new GetScheduledScanEventFilter { ScheduledScanId = [jobDetailSplit[0]] },
            QueryToCall = GetScanQueryToCall.GetById,
            TenantId = jobDetailSplit[JobNameTenantIndex],
        }, context.CancellationToken);
        // A schedule reported as not found is removed from the scheduler under the full job key
        // name, and the run ends.
        if(scanScheduleResponse.Result == RpcResponse.ResultType.DataNotFound)
        {
            Log.Information("Scheduled scan not found (id: {ScanScheduleId}). Removing it from scheduler.", context.JobDetail.Key.Name);
            await _scanScheduler.RemoveSchedule(context.JobDetail.Key.Name, jobDetailSplit[JobNameTenantIndex], context.CancellationToken);
            return;
        }
        // Any other failure or an empty list is only logged, and the job is not removed. Otherwise
        // only the first returned schedule is used.
        if (scanScheduleResponse.Result != RpcResponse.ResultType.Success ||
            scanScheduleResponse.ScheduledScans == null ||
            !scanScheduleResponse.ScheduledScans.Any())
        {
            Log.Error("Scheduled scan with id {ScanScheduleId} cannot be retrieved.", context.JobDetail.Key.Name);
            return;
        }
        var scanSchedule = scanScheduleResponse.ScheduledScans.First();

        var nextFireTime = context.NextFireTimeUtc;

        // Even with an invalid license the stored next scan time is advanced, so it keeps pace
        // with the trigger while no scan starts.
        if (!await _cacheHashService.Get<bool>("MDSS-Cache-License-Validation-Status", context.CancellationToken))
        {
            Log.Warning("License is not valid. {ScanName} cannot start", "Scheduled Process");

            await UpdateNextFireTimeForScheduleScan(nextFireTime, scanSchedule,
                jobDetailSplit[JobNameTenantIndex], context.CancellationToken);
            return;
        }

        // A null next fire time means this is the trigger's last firing: its scan starts too, and
        // the stored time is not updated.
        if (nextFireTime == null || nextFireTime > DateTime.UtcNow)
        {
            // A failed workflow lookup is only logged. The run continues with a possibly null
            // Workflow, which HandleResponses handles by dropping the workflow part of its
            // message.
            var workflowResponse = await _eventBusService.PublishRpc<GetSingleWorkflowEvent, GetWorkflowRpcResponse>(new GetSingleWorkflowEvent()
            {
                SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = scanSchedule.WorkflowId, ShouldGetDefault = true, ShouldGetFirst = true },
                TenantId = jobDetailSplit[JobNameTenantIndex],
            }, context.CancellationToken);

            if (workflowResponse.Result == RpcResponse.ResultType.Failed)
                Log.Information("Cannot find workflow by id {WorkflowId} ", scanSchedule.WorkflowId);

            // A false result ends the run. When it is false because a run is still active, the
            // guard has already logged the skip and updated the next fire time.
            if (!await AvoidConcurrentScheduleRuns(context, scanSchedule, nextFireTime, workflowResponse.Workflow))
            {
                return;
            }

            // The scan starts as a ScheduleProcess run under a System user with an empty
            // ScanConfigDto. It carries the schedule's storage, partition, priority, workflow and
            // additional properties.
            var response = await _eventBusService.PublishRpc<StartScanEvent, StartScanRpcResponse>(
                new StartScanEvent()
                {
                    StorageId = scanSchedule.StorageId,
                    Name = scanSchedule.Name,
                    ScanScheduleId = scanSchedule.Id,
                    ScanType = ScanType.ScheduleProcess,
                    ScanPartition = scanSchedule.ScanPartition,
                    UserInfo = new UserInfo
                    {
                        UserId = "System",
                        UserName = "System",
                    },
                    MessagePriority = scanSchedule.Priority,
                    AdditionalProperties = scanSchedule.AdditionalProperties,
                    WorkflowId = scanSchedule.WorkflowId,
                    ScanConfigDto = new ScanConfigDto(),
                    TenantId = jobDetailSplit[JobNameTenantIndex],
                });

            // The next time is stored only after a successful start. A failed start keeps the old
            // stored time and is logged as an error below.
            if (response.Result == RpcResponse.ResultType.Success)
            {
                await UpdateNextFireTimeForScheduleScan(nextFireTime, scanSchedule,
                    jobDetailSplit[JobNameTenantIndex], context.CancellationToken);
            }

            HandleResponses(response, scanSchedule, workflowResponse);
        }
    }

    /// <summary>
    /// Returns true to let the run go ahead, and with AvoidConcurrentScheduleRuns off the check is
    /// skipped entirely. Otherwise Started scans on the same storage are fetched. The run is
    /// refused when that query fails, with no next-time update, or when one of those scans came
    /// from this schedule. Scans from other schedules on the storage, or a null scan list, do not
    /// block the run.
    /// </summary>
    private async Task<bool> AvoidConcurrentScheduleRuns(IJobExecutionContext context, ScheduledScanDto scanSchedule, DateTimeOffset? nextFireTime, WorkflowDto workflowDto)
    {
        var jobDetailSplit = context.JobDetail.Key.Name.Split(" ");
        if (scanSchedule.RecurrencePattern.AvoidConcurrentScheduleRuns)
        {
            var scans = await _eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
            {
                Filter = new GetScanEventFilter { ScanningState = [ScanningState.Started], StorageId = scanSchedule.StorageId },
                QueryToCall = GetScanQueryToCall.GetByEventFilter,
                TenantId = jobDetailSplit[JobNameTenantIndex],
            }, context.CancellationToken);
            if (scans.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("Failed to retrieve running scans with storageID {StorageId}", scanSchedule.StorageId);
                return false;
            }
            if (scans.Scans?.Any(scan => scan.ScanScheduleId == scanSchedule.Id) ?? false)
            {
                Log.Information(
                    "Skipping scheduled scan {ScanScheduleName} (ID: {ScanScheduleId}) because a previous scan from the same schedule is still running",
                    scanSchedule.Name, scanSchedule.Id);

                var storageResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
                    new StorageDbQueryEvent()
                    {
                        DbQueryType = StorageDbQueryType.GetById,
                        Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(scanSchedule.StorageId)),
                        TenantId = jobDetailSplit[JobNameTenantIndex],
                    }, context.CancellationToken);
                var storage = JsonParser<NewStorage>.Deserialize(storageResponse.Content);

                // A missing storage only skips the audit entry; the next fire time is still
                // updated and the run is still refused.
                if (storageResponse.Result != RpcResponse.ResultType.Success || storage == null)
                    Log.Information("Cannot find storage by id {StorageId} ", scanSchedule.StorageId);
                if (storage != null)
                    await _scanScheduleLog.LogSkipScanSchedule(storage, workflowDto, scanSchedule, ScanScheduleLogAction.Skip, AuditLogLevel.Warning, context.CancellationToken);

                await UpdateNextFireTimeForScheduleScan(nextFireTime, scanSchedule,
                    jobDetailSplit[JobNameTenantIndex], context.CancellationToken);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// With a workflow, the log arguments are the schedule name and id followed by the workflow's
    /// log data objects, in the order the two templates are joined in the message. Without one,
    /// only name and id are passed. Success logs at Information level and failure at Error.
    /// </summary>
    private static void HandleResponses(RpcResponse response, ScheduledScanDto scanSchedule, GetWorkflowRpcResponse workflowResponse)
    {
        var isSuccessfulStart = response.Result == RpcResponse.ResultType.Success;
        var msgTemplateResultPref = isSuccessfulStart ? "Started" : "Failed to start";

        var isWorkflowExisted = workflowResponse.Workflow != null;
        var scanLogInfo = scanSchedule.GetScanScheduleLogInfo().Template;
        var scanWfLogInfo = isWorkflowExisted ? workflowResponse.Workflow.GetWorkflowLogInfo().Template : null;

        var msgTemplate = isWorkflowExisted ? $"{msgTemplateResultPref} scan for scheduled scan {scanLogInfo} with configuration {scanWfLogInfo}"
            : msgTemplateResultPref + " scan for scheduled scan " + scanLogInfo;

        var logInfos = isWorkflowExisted ? new object[] { scanSchedule.Name, scanSchedule.Id }.Concat(workflowResponse.Workflow.GetWorkflowLogInfo().DataObjects).ToArray()
            : new object[] { scanSchedule.Name, scanSchedule.Id };

        if (isSuccessfulStart)
        {
            Log.Information(msgTemplate, logInfos);
            return;
        }

        Log.Error(msgTemplate, logInfos);
    }

    /// <summary>
    /// A null next fire time is logged and nothing is stored.
    /// </summary>
    private async Task UpdateNextFireTimeForScheduleScan(DateTimeOffset? nextFireTime, ScheduledScanDto scanSchedule, string tenantId, CancellationToken cancellationToken)
    {
        if (!nextFireTime.HasValue)
        {
            Log.Error("Unexpected: trigger does not have a next fire time");
            return;
        }
        Log.Information("ScheduledScansJob: next fire time for ({ScanScheduleName}) is {NextScheduledTime}", scanSchedule.Name, nextFireTime.Value.UtcDateTime);

        // A weekly schedule has one Quartz job per day, keyed "{schedule id} {day} {tenant id}",
        // so the stored time is the earliest next firing among those jobs. For example, if
        // Monday's job next fires Monday 09:00 and Thursday's fires Thursday 09:00, Monday's time
        // is stored. Only the first trigger of each day's job is read, taken from the default
        // scheduler.
        if (scanSchedule.RecurrencePattern.Type == RecurrencePatternDto.RecurrencePatternType.Weekly &&
            scanSchedule.RecurrencePattern.WeeklyRecurrence != null)
        {
            var scheduler = await StdSchedulerFactory.GetDefaultScheduler(cancellationToken);
            // If no day has a next fire time, DateTime.MaxValue is what gets stored.
            var closestNextScanTime = DateTime.MaxValue;
            foreach (var day in scanSchedule.RecurrencePattern.WeeklyRecurrence.DaysOfWeek)
            {
                var triggersOfJob = await scheduler.GetTriggersOfJob(
                    new JobKey(scanSchedule.Id + " " + day + " " + tenantId), cancellationToken);
                var trigger = triggersOfJob.ElementAt(0);

                var dayNextFireTime = trigger.GetNextFireTimeUtc();
                if (dayNextFireTime.HasValue)
                {
                    closestNextScanTime = dayNextFireTime.Value.UtcDateTime < closestNextScanTime ? dayNextFireTime.Value.UtcDateTime : closestNextScanTime;
                }
            }

            await _eventBusService.PublishRpc<UpdateScheduledScanEvent, UpdateScheduledScanRpcResponse>(new UpdateScheduledScanEvent()
            {
                ScheduledScanId = scanSchedule.Id,
                UpdateParameters = new UpdateScheduledScanParameters()
                {
                    NextScanTime = closestNextScanTime,
                },
                TenantId = tenantId,
            }, cancellationToken);
        }
        else
        {
            // Other patterns, and weekly ones without WeeklyRecurrence, store the given next fire
            // time as a UTC DateTime.
            await _eventBusService.PublishRpc<UpdateScheduledScanEvent, UpdateScheduledScanRpcResponse>(new UpdateScheduledScanEvent()
            {
                ScheduledScanId = scanSchedule.Id,
                UpdateParameters = new UpdateScheduledScanParameters()
                {
                    NextScanTime = nextFireTime.Value.UtcDateTime,
                },
                TenantId = tenantId,
            }, cancellationToken);
        }
    }

    public void Dispose()
    {
    }
}
