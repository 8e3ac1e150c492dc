/*
 * Starts the dispatcher's background work and answers its event-bus messages. OnStarted starts the
 * scan scheduler and subscribes the handlers. It then resets real-time scan status, runs license
 * validation, launches the remaining jobs on background tasks, sets a cache flag and starts the
 * retroactive statistics job last. Most handlers open a service scope for the message's tenant,
 * resolve one job, repository or scheduler from it, delegate to it and dispose the scope when they
 * return. The autodiscovery job is the only state a handler shares with startup: OnStarted assigns
 * it and its handler reads it. The scheduled-job handlers persist jobs and turn completion events
 * into retries or callbacks, and heartbeats refresh per-job cache keys.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.semaphore;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Each scoped handler builds its own scope with a using declaration. Scoped services resolved for
/// one message are therefore disposed when that handler returns and are not reused by the next
/// message.
/// </summary>
internal sealed class JobDispatcherService : IJobDispatcherService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IScanScheduler _scanScheduler;
    private readonly IEventBusService _eventBusService;
    private readonly IJobDispatcherJobsFactory _jobDispatcherJobsFactory;
    /// <summary>
    /// This field is not readonly because it is assigned in OnStarted, not in the constructor, so
    /// it stays null until OnStarted reaches that assignment.
    /// </summary>
    private IAutodiscoveryAccountItemsJob _autodiscoveryAccountItemsJob;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public JobDispatcherService(IServiceScopeFactory serviceScopeFactory,
        IScanScheduler scanScheduler,
        IEventBusService eventBusService,
        IJobDispatcherJobsFactory jobDispatcherJobsFactory,
        ICacheServiceFactory cacheServiceFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _scanScheduler = scanScheduler;
        _eventBusService = eventBusService;
        _jobDispatcherJobsFactory = jobDispatcherJobsFactory;
        _cacheServiceFactory = cacheServiceFactory;
    }

    public async Task OnStarted(CancellationToken cancellationToken)
    {
        // A token that is already cancelled stops startup here, before the scheduler or any
        // subscription is touched.
        cancellationToken.ThrowIfCancellationRequested();

        // The scheduler is started and awaited before any event handler is subscribed.
        await _scanScheduler.Start(cancellationToken);

        // subscribe to Event Bus to be aware of the schedule jobs
        await _eventBusService.SubscribeToScheduleJobEvent(ScheduleJobHandler, cancellationToken);

        // subscribe to Event Bus to be aware of the scan schedules that needs to be removed
        await _eventBusService.SubscribeToRemoveScansFromSchedulerEvent(RemoveScansFromSchedulerEventHandler, cancellationToken);

        // subscribe to Event Bus to be aware of license validation events
        await _eventBusService.SubscribeToLicenseValidationEvent(LicenseValidationEventHandler, cancellationToken);

        // subscribe to Event Bus to be aware of statistics generation events
        await _eventBusService.SubscribeToGenerateScanStatisticsEvent(
            GenerateStatisticsEventHandler,
            cancellationToken);
        // The workflow-remediation statistics event is routed to
        // GenerateWorkflowSnapshotsRemediationsOnDemand, which follows the same acknowledgement
        // pattern as the scan statistics handler.
        await _eventBusService.SubscribeToGenerateWorkflowRemediationsStatisticsEvent(
            GenerateWorkflowSnapshotsRemediationsOnDemand,
            cancellationToken);
        
        // Graph subscription events are request/response: the handler's
        // GraphSubscriptionRpcResponse is returned to the caller.
        await _eventBusService.SubscribeToGraphSubscriptionEvent(GraphSubscriptionEventHandler, cancellationToken);

        // subscribe to Event Bus to be aware of account autodiscovery jobs to run on-demand
        await _eventBusService.SubscribeToStartAutodiscoveryJobOnDemandEvent(StartAutodiscoveryJobOnDemandEventHandler,
             cancellationToken);

        // subscribe to Event Bus to reconfigure telemetry on runtime
        await _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);

        // GetTelemetryConfigHandler is public, unlike the other handlers, and it answers with an
        // RPC response.
        await _eventBusService.SubscribeToGetTelemetryConfigEvent(GetTelemetryConfigHandler, cancellationToken);

        // Scheduled-job creation and completion are both handled here, so this service keeps the
        // repository row of each job in step with its outcome.
        await _eventBusService.SubscribeToAddScheduledJobEvent(AddScheduledJobEventHandler, cancellationToken);

        await _eventBusService.SubscribeToScheduledJobCompletionEvent(ScheduledJobCompletionEventHandler, cancellationToken);

        // Heartbeats only touch the cache, never the database.
        await _eventBusService.SubscribeToExecutorHeartbeatEvent(ExecutorHeartbeatEventHandler, cancellationToken);

        // Real-time scan status is reset and awaited before any job is started.
        await _jobDispatcherJobsFactory.GetByType<IRtpPollingScanJob>().Job.ResetRealTimeScanStatus(cancellationToken);

        // License validation is awaited in full before the other jobs start, and the filter below
        // excludes it so that it is not started a second time.
        await _jobDispatcherJobsFactory.GetByType<ILicenseValidateJob>().Job.StartJob(cancellationToken);
        // GetAll returns pairs keyed by job interface type. Each value exposes the job instance
        // through its Job property.
        var scopedJobs = _jobDispatcherJobsFactory.GetAll();
        // The retroactive statistics job is also left out here because it is started separately at
        // the very end. The query is lazy and is only evaluated by ToList in the loop below.
        var enabledScopedJobs = scopedJobs.Where(kvp => kvp.Key != typeof(ILicenseValidateJob) && kvp.Key != typeof(IStatisticsRetroactiveJob)).Select(e => e.Value);
        // First throws if no entry is keyed by IAutodiscoveryAccountItemsJob. A missing
        // registration therefore aborts startup before any background job is launched.
        _autodiscoveryAccountItemsJob = (IAutodiscoveryAccountItemsJob)scopedJobs.Where(kvp => kvp.Key == typeof(IAutodiscoveryAccountItemsJob)).Select(e => e.Value).First().Job;
        // ToList takes a snapshot of the filtered jobs, so the launch loop iterates a fixed list
        // rather than the live query.
        foreach (var job in enabledScopedJobs.ToList())
        {
            // Each job is started without awaiting, so long-running jobs do not block startup.
            // Exceptions thrown by StartJob are not observed by OnStarted. A token that is already
            // cancelled keeps Task.Run from starting the job at all.
            _ = Task.Run(async () =>
            {
                await job.Job.StartJob(cancellationToken);
            }, cancellationToken);
        }
        
        // The flag is written only after every subscription and job launch above has been issued.
        await _cacheServiceFactory.CreateHashService().Set(
            "JobDispatcherListening",
            true,
            CacheOptionsHelper.GetObjectContentCacheOptions(),
            cancellationToken);

        // Start retroactive statistics job last — after all event handlers are subscribed and cache key is set
        // This ensures this instance owns the retroactive logic and all new events requiring handlers are covered
        await _jobDispatcherJobsFactory.GetByType<IStatisticsRetroactiveJob>().Job.StartJob(cancellationToken);

        // The log line is reached only when every awaited step above has completed without
        // throwing.
        Serilog.Log.Information("Job Dispatcher Service started and listening for jobs.");
    }
    
    /// <summary>
    /// Exceptions from the statistics job are logged and not rethrown. When the message is
    /// orchestrated, the caller is told the outcome through a success or failure acknowledgement
    /// that carries the same StatisticsIdentifier.
    /// </summary>
    private async Task GenerateWorkflowSnapshotsRemediationsOnDemand(
        GenerateWorkflowSnapshotsRemediationsStatisticsEvent message,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The tenant-bound scope is created outside the try block, so a failure here propagates
        // and no acknowledgement is sent.
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var workflowStatisticsJob = scope.ServiceProvider.GetRequiredService<IWorkflowStatisticsJob>();

        try
        {
            await workflowStatisticsJob.GenerateWorkflowRemediationsStatisticsOnDemand(message.ScanId, cancellationToken);

            // Publish acknowledgement only when called from orchestrator
            if (message.IsOrchestrated)
            {
                var acknowledgement = new StatisticsAcknowledgementEvent
                {
                    ScanId = message.ScanId,
                    EventType = StatisticsEventType.WorkflowRemediations,
                    IsSuccess = true,
                    StatisticsIdentifier = message.StatisticsIdentifier,
                    TenantId = message.TenantId
                };

                // If publishing this success acknowledgement throws, control passes to the catch
                // block, which then publishes a failure acknowledgement for the same scan.
                await _eventBusService.PublishStatisticsAcknowledgementEvent(acknowledgement, cancellationToken);
                Serilog.Log.Information("Sent acknowledgement for GenerateWorkflowRemediationsStatisticsEvent - ScanId: {ScanId}", message.ScanId);
            }
        }
        catch (Exception ex)
        {
            // ex.Message is forwarded as ErrorMessage in the failure acknowledgement below.
            Serilog.Log.Error(ex, "Error handling GenerateWorkflowRemediationsStatisticsEvent for ScanId: {ScanId}", message.ScanId);

            // Publish failure acknowledgement only when called from orchestrator
            if (message.IsOrchestrated)
            {
                var acknowledgement = new StatisticsAcknowledgementEvent
                {
                    ScanId = message.ScanId,
                    EventType = StatisticsEventType.WorkflowRemediations,
                    IsSuccess = false,
                    ErrorMessage = ex.Message,
                    StatisticsIdentifier = message.StatisticsIdentifier,
                    TenantId = message.TenantId
                };

                // This publish is not guarded, so if it throws, the exception leaves the handler.
                await _eventBusService.PublishStatisticsAcknowledgementEvent(acknowledgement, cancellationToken);
            }
        }
    }

    /// <summary>
    /// There is no try/catch here, so exceptions from the graph job propagate to the event bus
    /// subscription instead of being converted into a response.
    /// </summary>
    private async Task<GraphSubscriptionRpcResponse> GraphSubscriptionEventHandler(
        GraphSubscriptionEvent message,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var graphJob = scope.ServiceProvider.GetRequiredService<IGraphSubscriptionJob>();

        return await graphJob.HandleGraphSubscription(message, cancellationToken);
    }

    /// <summary>
    /// This handler has no explicit cancellation check. It resolves a scheduler from the tenant
    /// scope instead of using the _scanScheduler field.
    /// </summary>
    private async Task ScheduleJobHandler(ScheduleJobToSchedulerEvent message, CancellationToken cancellationToken = default)
    {
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var scanScheduler = scope.ServiceProvider.GetRequiredService<IScanScheduler>();

        try
        {
            await scanScheduler.AddScanSchedule(message.ScanScheduleId, message.TenantId, cancellationToken);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the publisher of the schedule event receives
            // no failure signal.
            Serilog.Log.Error(ex, "Something went wrong for scan schedule with id ({ScanScheduleId}), ", message.ScanScheduleId);
        }
    }

    /// <summary>
    /// Removals run one at a time, in list order. An empty list returns Success without any call.
    /// An exception from RemoveSchedule propagates, leaving the remaining ids unremoved and
    /// returning no response.
    /// </summary>
    private async Task<RemoveScansFromSchedulerRpcResponse> RemoveScansFromSchedulerEventHandler(RemoveScansFromSchedulerEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var onDemandScanScheduler = scope.ServiceProvider.GetRequiredService<IScanScheduler>();

        foreach (string scanId in message.ScanScheduleIds)
        {
            await onDemandScanScheduler.RemoveSchedule(scanId, message.TenantId, cancellationToken);
        }

        // Success is returned whenever every removal finished without throwing. No per-id result
        // is reported.
        return new RemoveScansFromSchedulerRpcResponse
        {
            Result = RpcResponse.ResultType.Success
        };
    }

    /// <summary>
    /// This handler resolves ILicenseValidateJob from the tenant scope and runs it on demand.
    /// Unlike the startup call, it does not go through the jobs factory.
    /// </summary>
    private async Task LicenseValidationEventHandler(LicenseValidationEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var statisticsJob = scope.ServiceProvider.GetRequiredService<ILicenseValidateJob>();

        await statisticsJob.StartJobOnDemand(cancellationToken);
    }

    /// <summary>
    /// The scan id and the ShouldRefreshDailyStats flag go to the statistics job. Acknowledgement
    /// and error handling mirror the workflow-remediation handler and use the ScanStatistics event
    /// type.
    /// </summary>
    private async Task GenerateStatisticsEventHandler(
        GenerateScanStatisticsEvent generateScanStatisticsEvent,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(generateScanStatisticsEvent.TenantId);
        var statisticsJob = scope.ServiceProvider.GetRequiredService<IStatisticsJob>();

        try
        {
            // If this call throws, an orchestrated caller receives a failure acknowledgement with
            // IsSuccess false and the exception message.
            await statisticsJob.GenerateScanStatisticsOnDemand(generateScanStatisticsEvent.ScanId, generateScanStatisticsEvent.ShouldRefreshDailyStats, cancellationToken);

            // Publish acknowledgement only when called from orchestrator
            if (generateScanStatisticsEvent.IsOrchestrated)
            {
                var acknowledgement = new StatisticsAcknowledgementEvent
                {
                    ScanId = generateScanStatisticsEvent.ScanId,
                    EventType = StatisticsEventType.ScanStatistics,
                    IsSuccess = true,
                    StatisticsIdentifier = generateScanStatisticsEvent.StatisticsIdentifier,
                    TenantId = generateScanStatisticsEvent.TenantId
                };

                await _eventBusService.PublishStatisticsAcknowledgementEvent(acknowledgement, cancellationToken);
                Serilog.Log.Information("Sent acknowledgement for GenerateScanStatisticsEvent - ScanId: {ScanId}", generateScanStatisticsEvent.ScanId);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error handling GenerateScanStatisticsEvent for ScanId: {ScanId}", generateScanStatisticsEvent.ScanId);

            // Publish failure acknowledgement only when called from orchestrator
            if (generateScanStatisticsEvent.IsOrchestrated)
            {
                var acknowledgement = new StatisticsAcknowledgementEvent
                {
                    ScanId = generateScanStatisticsEvent.ScanId,
                    EventType = StatisticsEventType.ScanStatistics,
                    IsSuccess = false,
                    ErrorMessage = ex.Message,
                    StatisticsIdentifier = generateScanStatisticsEvent.StatisticsIdentifier,
                    TenantId = generateScanStatisticsEvent.TenantId
                };
                // A failure in this publish escapes the catch block and reaches the subscription.
                await _eventBusService.PublishStatisticsAcknowledgementEvent(acknowledgement, cancellationToken);
            }
        }
    }

    /// <summary>
    /// No tenant scope is created here. The tenant id is passed as an argument to the shared job
    /// instance that OnStarted captured.
    /// </summary>
    private async Task StartAutodiscoveryJobOnDemandEventHandler(StartAutodiscoveryJobOnDemandEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _autodiscoveryAccountItemsJob.StartAccountAutodiscoveryOnDemand(
            message.AccountId, message.TenantId, cancellationToken);
    }

    /// <summary>
    /// The handler runs synchronously and returns a completed task. The telemetry manager is
    /// resolved from a tenant scope that is disposed when the method returns.
    /// </summary>
    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(request.TenantId);
        var telemetryManager = scope.ServiceProvider.GetRequiredService<jalridex.mdss.optel.IMdssTelemetryManager>();
        telemetryManager.Reconfigure(request.TelemetryConfig);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The request argument is ignored. The configuration is read from the settings repository and
    /// copied into the telemetry DTO types.
    /// </summary>
    public async Task<GetTelemetryConfigRpcResponse> GetTelemetryConfigHandler(GetTelemetryConfigRpcEvent _,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope(); // no tenant scoping because telemetry is global

        try
        {
            var settingsRepository = scope.ServiceProvider.GetRequiredService<ISettingsRepository>();
            var telemetryConfig = await settingsRepository.GetTelemetryConfig(cancellationToken);
            // The collector projection is passed to the List constructor, which enumerates it at
            // once. A missing collector or endpoint therefore throws inside the try block and
            // yields the ServerError response.
            var telemetryConfigDto = new jalridex.optel.TelemetryConfig
            {
                IsEnabled = telemetryConfig.IsEnabled,
                AutoInstrumentation = telemetryConfig.AutoInstrumentation,
                OptelCollectors = new List<jalridex.optel.OptelCollector>(
                    telemetryConfig.OptelCollectors.Select(x => new jalridex.optel.OptelCollector
                    {
                        MetricEndpoint = new jalridex.optel.OptelCollectorEndpoint
                        {
                            EndpointUrl = x.MetricEndpoint.EndpointUrl,
                            EndpointApiKey = x.MetricEndpoint.EndpointApiKey,
                            Protocol = (jalridex.optel.OptelCollectorEndpointProtocol)x.MetricEndpoint.Protocol
                        },
                        TraceEndpoint = new jalridex.optel.OptelCollectorEndpoint
                        {
                            EndpointUrl = x.TraceEndpoint.EndpointUrl,
                            EndpointApiKey = x.TraceEndpoint.EndpointApiKey,
                            Protocol = (jalridex.optel.OptelCollectorEndpointProtocol)x.TraceEndpoint.Protocol
                        }
                    })
                )
            };

            return new GetTelemetryConfigRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                TelemetryConfig = telemetryConfigDto
            };
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to retrieve telemetry config");

            // No exception detail is returned to the caller, only the fixed response key and
            // message. The detail goes to the log.
            return new GetTelemetryConfigRpcResponse
            {
                Result = RpcResponse.ResultType.ServerError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occured",
            };
        }
    }
    
    /// <summary>
    /// The handler persists a new Pending job. Singleton requests add a row or refresh the payload
    /// of the existing one. Cancellation and other failures are logged and not rethrown.
    /// </summary>
    private async Task AddScheduledJobEventHandler(AddScheduledJobEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var repository = scope.ServiceProvider.GetRequiredService<IScheduledJobRepository>();

        try
        {
            // CreateVersion7 builds a time-ordered GUID, so ids sort roughly by creation time.
            var scheduledJob = new ScheduledJob
            {
                Id = Guid.CreateVersion7().ToString(),
                CallerServiceName = message.CallerServiceName,
                JobName = message.JobName,
                Payload = message.Payload,
                CallbackQueue = message.CallbackQueue,
                Status = ScheduledJobStatus.Pending,
                MaxRetries = message.MaxRetries,
                TtlSeconds = message.TtlSeconds,
                IsSingleton = message.IsSingleton
            };

            if (message.IsSingleton)
            {
                // A false result means no new row was inserted. The else branch then overwrites
                // the payload of the pending singleton instead of adding a duplicate.
                var inserted = await repository.TryAddSingleton(scheduledJob, cancellationToken);
                if (inserted)
                {
                    Serilog.Log.Information(
                        "Singleton job {JobName} added with id {JobId} for tenant {TenantId}",
                        scheduledJob.JobName, scheduledJob.Id, scheduledJob.TenantId);
                }
                else
                {
                    // update payload so the single pending row holds the latest payload.
                    await repository.UpdatePendingSingletonPayload(message.JobName, message.TenantId, message.Payload, cancellationToken);
                    Serilog.Log.Information(
                        "Singleton job {JobName} for tenant {TenantId}: updated Pending with latest payload",
                        message.JobName, message.TenantId);
                }
                // Singleton requests never reach the plain Add below.
                return;
            }

            await repository.Add(scheduledJob, cancellationToken);

            Serilog.Log.Information(
                "Scheduled job {JobName} added with id {JobId} for tenant {TenantId}",
                scheduledJob.JobName, scheduledJob.Id, scheduledJob.TenantId);
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is reported at Information level, separately from real failures.
            Serilog.Log.Information(ex, $"Event {nameof(AddScheduledJobEventHandler)} was canceled.");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to add scheduled job {JobName} for tenant {TenantId}",
                message.JobName, message.TenantId);
        }
    }

    /// <summary>
    /// The completion handler loads the job, counts failures against MaxRetries and guards
    /// successes against a second trigger. It publishes a callback only on the first success or on
    /// the final failure.
    /// </summary>
    private async Task ScheduledJobCompletionEventHandler(ScheduledJobCompletionEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var repository = scope.ServiceProvider.GetRequiredService<IScheduledJobRepository>();

        try
        {
            // 1. Retrieve the original job to get callback info and retry status
            var originalJob = await repository.GetById(message.JobId, message.TenantId, cancellationToken);
            
            // An unknown job id is logged as a warning and ignored, with no callback.
            if (originalJob == null)
            {
                Serilog.Log.Warning("Received completion event for unknown job {OriginalJobId}", message.JobId);
                return;
            }

            // 2. Check if the trigger already fired for this status
            bool isSuccess = message.IsSuccess;
            
            // This early check reads the CompletionTriggered value loaded above. The atomic guard
            // against a concurrent duplicate is MarkCompletionTriggered further down.
            if (isSuccess && originalJob.CompletionTriggered)
            {
                Serilog.Log.Debug("Skipping success trigger for job {JobId} - already fired", message.JobId);
                return;
            }
            
            // A failure does not check CompletionTriggered. It raises the retry count: while
            // retries are left the job goes back to Pending for another try; the last failure
            // leaves it Failed and is called back below.
            if (!isSuccess)
            {
                // The return value reports whether the increment was applied. When it is false,
                // the handler stops without a callback.
                var counted = await repository.IncrementRetryCount(message.JobId, ScheduledJobStatus.Failed, message.ErrorMessage, cancellationToken);
                Serilog.Log.Information("Job {OriginalJobId} failed: {ErrorMessage}.", message.JobId, message.ErrorMessage);
                // RetryCount is the value read before the increment. For example, with MaxRetries
                // 2 the counts read are 0, then 1, then 2, so the first two failures return and
                // the third failure goes on to the callback.
                if (!counted || originalJob.RetryCount < originalJob.MaxRetries)
                    return;
            }

            // 3. Mark as consumed first (prevent double-consume)
            bool marked = !isSuccess || await repository.MarkCompletionTriggered(message.JobId, cancellationToken);
            if (!marked)
            {
                Serilog.Log.Debug("Skipping success trigger for job {JobId} - already marked", message.JobId);
                return;
            }

            // 4. Publish callback event if configured
            if (!string.IsNullOrEmpty(originalJob.CallbackQueue))
            {
                var callbackEvent = new JobCompletedCallbackEvent
                {
                    OriginalJobId    = originalJob.Id,
                    CallerServiceName = originalJob.CallerServiceName,
                    JobName           = originalJob.JobName,
                    Payload           = originalJob.Payload,
                    Status = isSuccess ? JobCompletionStatus.Completed : JobCompletionStatus.Failed,
                    ErrorMessage = message.ErrorMessage,
                    TenantId = message.TenantId
                };
                // The callback goes to the queue stored on the job, with the status derived from
                // isSuccess and the original payload.
                await _eventBusService.PublishJobCompletedCallback(originalJob.CallbackQueue, callbackEvent, cancellationToken);
            }
        }
        catch (Exception ex) 
        {
             // Errors from the repository or from publishing are logged and swallowed, so the
             // completion event is not retried by this handler.
             Serilog.Log.Error(ex, "Failed to handle completion event for job {OriginalJobId}", message.JobId);
        }
    }

    // Heartbeat events are fire-and-forget (Publish, not RPC), so this handler will be invoked by
    // the EventBusService subscription wired in OnStarted. 
    private async Task ExecutorHeartbeatEventHandler(ExecutorHeartbeatEvent message, CancellationToken cancellationToken)
    {
        // The cancellation check sits inside the try block, so cancellation is logged at
        // Information level and does not propagate, unlike most other handlers here.
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var cacheHashService = _cacheServiceFactory.CreateHashService();
            // With absolute expiration, each Set restarts the full TTL. If the TTL is 30 seconds,
            // a job whose heartbeats stop loses its key 30 seconds after the last one.
            var heartbeatOptions = new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = TimeSpan.FromSeconds(EnvironmentVariable.ExecutorHeartbeatTtlSeconds)
            };

            // An empty ActiveJobIds list writes nothing. If a cache call throws part-way through,
            // the jobs processed before it keep their refreshed keys.
            foreach (var jobId in message.ActiveJobIds)
            {
                // 1. Refresh the heartbeat TTL; sustained heartbeats keep the key alive
                await cacheHashService.Set($"executor_heartbeat:{jobId}", true, heartbeatOptions, cancellationToken);

                // 2. Job is healthy again — clear the re-dispatch marker so the next TTL expiry can trigger re-dispatch
                await cacheHashService.RemoveCacheItem($"executor_job_redispatched:{jobId}", cancellationToken);
            }
        }
        catch (OperationCanceledException ex)
        {
            Serilog.Log.Information(ex, $"Event {nameof(ExecutorHeartbeatEventHandler)} was canceled.");
        }
        catch (Exception ex)
        {
            // ActiveJobIds is joined into one comma-separated string, so the log entry lists every
            // job id in the event.
            Serilog.Log.Error(ex, "Failed to process Heartbeat event with jobs {JobIds}", string.Join(", ", message.ActiveJobIds.ToArray()));
        }
    }
}
