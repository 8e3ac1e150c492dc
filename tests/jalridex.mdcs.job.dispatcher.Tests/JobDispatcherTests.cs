/*
 * Drives the job dispatcher through the bus and MediatR the way a caller would. Jobs are added
 * with AddScheduledJobEvent, and dispatch and the heartbeat and timeout sweeps are triggered by
 * sending their commands directly. Results are read from the dispatcher's ScheduledJobs table and
 * from a per-test executor queue. Each job gets a random name and its own queue, so tests in the
 * shared collection only see their own deliveries, and WaitFor polls because bus delivery and
 * handler writes complete asynchronously. A separate class checks the cache-backed semaphore that
 * lets one instance execute while the others wait.
 */
using Xunit;
using MediatR;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Quartz.Impl.Matchers;

namespace jalridex.mdcs.job.dispatcher.Tests;

[Collection(nameof(ProgramFixture))]
public sealed class JobDispatcherTests(ProgramFixture fixture)
{
    /// <summary>
    /// Upper bound for every poll and every awaited callback in this class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Each command goes through the mediator of a fresh scope, so scoped services such as the
    /// DbContext are new per command.
    /// </summary>
    private async Task Send(IRequest<Unit> command)
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IMediator>().Send(command);
    }

    /// <summary>
    /// A new scope per call plus AsNoTracking mean each poll reads the row as the dispatcher last
    /// saved it; the result is null until the add event has been consumed.
    /// </summary>
    private async Task<ScheduledJob?> StoredJob(string jobName)
    {
        using var scope = fixture.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<JobDispatcherDbContext>().ScheduledJobs
            .AsNoTracking().FirstOrDefaultAsync(j => j.JobName == jobName);
    }

    /// <summary>
    /// Queues a job for a fresh executor queue and returns the queue's deliveries.
    /// </summary>
    private async Task<(string JobName, List<ExecuteScheduledJobEvent> Deliveries, TaskCompletionSource<JobCompletedCallbackEvent> Callback)> AddJob(int ttlSeconds = 0, int maxRetries = 0)
    {
        // The queue is the lower-cased job name plus _queue, for example testab12cd34_queue. The
        // dispatcher gets it as CallbackQueue, and GetExecuteJobOptions(queue) gives the options
        // the test listens with.
        var jobName = "Test" + Guid.NewGuid().ToString("N")[..8];
        var queue = jobName.ToLowerInvariant() + "_queue";
        var deliveries = new List<ExecuteScheduledJobEvent>();
        // RunContinuationsAsynchronously keeps the awaiting test from resuming on the bus
        // consumer's thread inside TrySetResult.
        var callback = new TaskCompletionSource<JobCompletedCallbackEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        // One subscription receives both kinds of message the dispatcher sends to the caller's
        // queue.
        await fixture.Bus.Subscribe<CallbackQueueMessage>(JobDispatcherEvents.GetExecuteJobOptions(queue), (message, _) =>
        {
            // A non-null OriginalJobId marks a completion callback, and only the first callback is
            // kept. Any other message is an execute request, added under a lock because the
            // consumer may run concurrently.
            if (message.OriginalJobId != null)
                callback.TrySetResult(new JobCompletedCallbackEvent { OriginalJobId = message.OriginalJobId, Payload = message.Payload, Status = message.Status, TenantId = "" });
            else
                lock (deliveries) deliveries.Add(new ExecuteScheduledJobEvent { JobId = message.JobId!, JobName = message.JobName!, Payload = message.Payload!, TenantId = "" });
            return Task.CompletedTask;
        });
        await fixture.Bus.Publish(new AddScheduledJobEvent
        {
            CallerServiceName = "Tests", JobName = jobName, Payload = "{\"n\": 1}", CallbackQueue = queue, TtlSeconds = ttlSeconds, MaxRetries = maxRetries, TenantId = ""
        }, JobDispatcherEvents.GetOptions(nameof(AddScheduledJobEvent)));
        // Returning only after the row exists means a dispatch sent next can find the job pending.
        await WaitFor(async () => await StoredJob(jobName) != null);
        return (jobName, deliveries, callback);
    }

    /// <summary>
    /// Adds a job with TenantId null and nobody listening on its queue, for tests that only inspect
    /// the stored row.
    /// </summary>
    private Task PublishAddJob(string jobName, string queue, string payload, bool isSingleton = false) =>
        fixture.Bus.Publish(new AddScheduledJobEvent
        {
            CallerServiceName = "Tests", JobName = jobName, Payload = payload, CallbackQueue = queue, IsSingleton = isSingleton, TenantId = null!
        }, JobDispatcherEvents.GetOptions(nameof(AddScheduledJobEvent)));

    /// <summary>
    /// Polls every 200 ms. When Wait elapses the delay throws TaskCanceledException, failing the
    /// test instead of looping on; a condition that throws fails at once.
    /// </summary>
    private static async Task WaitFor(Func<Task<bool>> condition)
    {
        using var timeout = new CancellationTokenSource(Wait);
        while (!await condition())
            await Task.Delay(200, timeout.Token);
    }

    [Fact]
    public async Task ScanScheduleAddedOverTheBus_IsInQuartzAndFires()
    {
        var scheduleId = "sched-" + Guid.NewGuid().ToString("N")[..8];

        await fixture.Bus.Publish(new ScheduleJobToSchedulerEvent { ScanScheduleId = scheduleId, TenantId = "" },
            JobDispatcherEvents.GetOptions(JobDispatcherEvents.ScheduleJobToScheduler));

        // Quartz job keys for a schedule start with the schedule id and a space, so keys in every
        // group are searched for that prefix.
        await WaitFor(async () => (await fixture.Scheduler.GetJobKeys(GroupMatcher<Quartz.JobKey>.AnyGroup()))
            .Any(k => k.Name.StartsWith(scheduleId + " ")));
        // ScheduleFired must yield this schedule's id within Wait, showing the scheduled job
        // actually ran.
        Assert.Equal(scheduleId, await fixture.ScheduleFired.Task.WaitAsync(Wait));
    }

    [Fact]
    public async Task ScheduledJob_IsDispatchedCompletedAndCalledBack()
    {
        var (jobName, deliveries, callback) = await AddJob();

        // Dispatch delivers the pending job to its queue; the test then plays the executor and
        // reports success for the delivered job id.
        await Send(new DispatchPendingJobsCommandRequest());
        await WaitFor(() => Task.FromResult(deliveries.Count == 1));
        await fixture.Bus.Publish(new ScheduledJobCompletionEvent { JobId = deliveries[0].JobId, IsSuccess = true, TenantId = "" },
            JobDispatcherEvents.GetOptions(nameof(ScheduledJobCompletionEvent)));

        // The callback on the caller's queue must name the dispatched job, and the stored row must
        // end Completed.
        Assert.Equal(deliveries[0].JobId, (await callback.Task.WaitAsync(Wait)).OriginalJobId);
        Assert.Equal(ScheduledJobStatus.Completed, (await StoredJob(jobName))!.Status);
    }

    [Fact]
    public async Task FailedJob_RunsOncePerTryAndIsCalledBackAfterTheLast()
    {
        // MaxRetries 1 means two runs: the first failure is retried and the second is final.
        var (jobName, deliveries, callback) = await AddJob(maxRetries: 1);
        // Each round dispatches, waits for the delivery count to reach the round number, and
        // reports failure for the same job id. It then waits until RetryCount matches, so the next
        // dispatch starts only after the failure is recorded.
        for (var run = 1; run <= 2; run++)
        {
            await Send(new DispatchPendingJobsCommandRequest());
            await WaitFor(() => Task.FromResult(deliveries.Count == run));
            await fixture.Bus.Publish(new ScheduledJobCompletionEvent { JobId = deliveries[0].JobId, IsSuccess = false, ErrorMessage = "failed", TenantId = "" },
                JobDispatcherEvents.GetOptions(nameof(ScheduledJobCompletionEvent)));
            await WaitFor(async () => (await StoredJob(jobName))!.RetryCount == run);
        }

        // The callback reports Failed, the row is Failed, and a delivery count of two shows one
        // run per try.
        Assert.Equal(JobCompletionStatus.Failed, (await callback.Task.WaitAsync(Wait)).Status);
        Assert.Equal(ScheduledJobStatus.Failed, (await StoredJob(jobName))!.Status);
        Assert.Equal(2, deliveries.Count);
    }

    [Fact]
    public async Task SingleTenantSingletonRequestedTwice_KeepsOnePendingJobWithTheLatestPayload()
    {
        var jobName = "Test" + Guid.NewGuid().ToString("N")[..8];
        // The same singleton job name is added twice; the second add must update the pending row
        // instead of inserting another.
        await PublishAddJob(jobName, jobName.ToLowerInvariant() + "_queue", "{\"n\": 1}", isSingleton: true);
        await WaitFor(async () => await StoredJob(jobName) != null);

        await PublishAddJob(jobName, jobName.ToLowerInvariant() + "_queue", "{\"n\": 2}", isSingleton: true);

        // A '2' in the payload is the sign that the second add has been applied.
        await WaitFor(async () => (await StoredJob(jobName))!.Payload.Contains('2'));
        using var scope = fixture.Services.CreateScope();
        // Counting rows by job name in a fresh context checks that only one row remains.
        Assert.Equal(1, await scope.ServiceProvider.GetRequiredService<JobDispatcherDbContext>().ScheduledJobs.CountAsync(j => j.JobName == jobName));
    }

    [Fact]
    public async Task JobWithABadCallbackQueue_FailsAloneInItsDispatchBatch()
    {
        var badJob = "Test" + Guid.NewGuid().ToString("N")[..8];
        // This callback queue lacks the _queue suffix the other jobs use; the job is added first
        // so it is pending in the same dispatch batch as the good job added next.
        await PublishAddJob(badJob, "no-queue-suffix", "{}");
        await WaitFor(async () => await StoredJob(badJob) != null);
        var (_, deliveries, _) = await AddJob();

        // One dispatch covers both jobs: the good job must still be delivered while the bad one is
        // marked Failed.
        await Send(new DispatchPendingJobsCommandRequest());

        await WaitFor(() => Task.FromResult(deliveries.Count == 1));
        Assert.Equal(ScheduledJobStatus.Failed, (await StoredJob(badJob))!.Status);
    }

    [Fact]
    public async Task JobWithoutExecutorHeartbeat_IsRedispatchedOnceAfterTheGracePeriod()
    {
        var (_, deliveries, _) = await AddJob();
        await Send(new DispatchPendingJobsCommandRequest());
        await WaitFor(() => Task.FromResult(deliveries.Count == 1));

        // Just dispatched: its executor has the grace period (1 s in these tests) to beat.
        await Send(new HandleExecutorHeartbeatLostJobsCommandRequest());
        // The first sweep ran inside the grace period, so after waiting past it with no heartbeat,
        // nothing may have been redispatched yet.
        await Task.Delay(1500);
        Assert.Single(deliveries);

        // Two sweeps after the grace period must give exactly one redispatch; the extra second of
        // waiting gives a duplicate time to show up.
        await Send(new HandleExecutorHeartbeatLostJobsCommandRequest());
        await Send(new HandleExecutorHeartbeatLostJobsCommandRequest());
        await WaitFor(() => Task.FromResult(deliveries.Count == 2));
        await Task.Delay(1000);

        Assert.Equal(2, deliveries.Count);
        // Every delivery carries the same job id, so the redispatch reused the job rather than
        // creating another.
        Assert.All(deliveries, d => Assert.Equal(deliveries[0].JobId, d.JobId));
    }

    [Fact]
    public async Task RunningJobPastItsTtl_IsFailedAsExpired()
    {
        // With a one-second TTL, a job running for 1.5 s without a completion must be failed by
        // the timeout sweep.
        var (jobName, deliveries, _) = await AddJob(ttlSeconds: 1);
        await Send(new DispatchPendingJobsCommandRequest());
        await WaitFor(() => Task.FromResult(deliveries.Count == 1));
        await Task.Delay(1500);

        await Send(new HandleTimedOutJobsCommandRequest());

        var job = await StoredJob(jobName);
        Assert.Equal(ScheduledJobStatus.Failed, job!.Status);
        // The error message must begin with the ExpiredWhileRunning reason.
        Assert.StartsWith(ScheduledJobFailureReason.ExpiredWhileRunning, job.ErrorMessage);
    }

    [Fact]
    public async Task LicenceJob_WithoutAValidLicence_RecordsTheInvalidState()
    {
        // The validation status is set to true first, so a false value afterwards comes from the
        // job's run.
        var cache = fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        await cache.Set("MDSS-Cache-License-Validation-Status", true, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });

        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ILicenseValidateJob>().StartJobOnDemand();

        Assert.False(await cache.Get<bool>("MDSS-Cache-License-Validation-Status"));
    }

    [Fact]
    public async Task BeginReEncryption_StoresAndSendsOneCommandPerParticipant_AndRefusesASecondWhileItIsInProgress()
    {
        // Sagas earlier runs left in progress would have this begin refused.
        using (var scope = fixture.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().ReEncryptionSagas.Where(s => s.Status == ReEncryptionSagaStatus.InProgress)
                .ExecuteUpdateAsync(s => s.SetProperty(saga => saga.Status, ReEncryptionSagaStatus.Failed));

        var sagaId = Guid.NewGuid().ToString();
        var secondSagaId = Guid.NewGuid().ToString();
        await PublishBegin(sagaId);

        // Waits until there is one stored ReEncryptionCommandEvent mentioning the saga id for each
        // entry of ReEncryptionParticipants.All.
        await WaitFor(async () => (await StoredCommands(sagaId)).Count() == ReEncryptionParticipants.All.Count());

        // A second begin while the first saga is in progress adds no saga and sends no command.
        await PublishBegin(secondSagaId);
        // The absence of commands can't be polled for, so a fixed five-second wait gives a refused
        // begin time to have shown up.
        await Task.Delay(TimeSpan.FromSeconds(5));
        Assert.Empty(await StoredCommands(secondSagaId));

        // The saga the participants' acknowledgements are recorded on; removed so no saga stays in progress.
        using (var scope = fixture.Services.CreateScope())
        {
            // GetById returning null for the second saga id shows that the refused begin stored no
            // saga.
            var sagas = scope.ServiceProvider.GetRequiredService<jalridex.mdss.security.IReEncryptionSagaRepository>();
            Assert.Null(await sagas.GetById(secondSagaId));
            var saga = await sagas.GetById(sagaId);
            Assert.Equal(ReEncryptionSagaStatus.InProgress, saga!.Status);
            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().ReEncryptionSagas.Where(s => s.Id == sagaId).ExecuteDeleteAsync();
        }

        // Stored commands are sent again at every start of the dispatcher: leave none behind.
        using var cleanup = fixture.Services.CreateScope();
        var events = cleanup.ServiceProvider.GetRequiredService<IEventsRepository>();
        foreach (var stored in await StoredCommands(sagaId))
            await events.Delete(stored.Id);
    }

    private Task PublishBegin(string sagaId) =>
        fixture.Bus.Publish(new BeginReEncryptionEvent { SagaId = sagaId, OldKey = "old", NewKey = "new", TenantId = "" },
            JobDispatcherEvents.GetOptions(nameof(BeginReEncryptionEvent)));

    /// <summary>
    /// Commands are matched to a saga by the saga id appearing anywhere in their serialized
    /// Properties; a random GUID keeps that substring match unambiguous.
    /// </summary>
    private async Task<IEnumerable<MdssEvent>> StoredCommands(string sagaId)
    {
        using var scope = fixture.Services.CreateScope();
        var stored = await scope.ServiceProvider.GetRequiredService<IEventsRepository>().GetByEventName(nameof(ReEncryptionCommandEvent));
        return stored.Where(e => e.Properties.Contains(sagaId));
    }

    /// <summary>
    /// What arrives on a caller's queue: an execute request or the completion callback.
    /// </summary>
    private sealed class CallbackQueueMessage : EventBusInternalMessage
    {
        /// <summary>
        /// Set on execute requests; copied into the delivery as the id a completion event must
        /// name.
        /// </summary>
        public string? JobId { get; set; }
        public string? JobName { get; set; }
        public string? Payload { get; set; }
        public JobCompletionStatus Status { get; set; }
        /// <summary>
        /// Non-null only on completion callbacks, which is how the subscriber in AddJob tells the
        /// two kinds of message apart.
        /// </summary>
        public string? OriginalJobId { get; set; }
    }
}

/// <summary>
/// Connects to the cache server directly, without the program's services or the ProgramFixture
/// collection.
/// </summary>
public sealed class SemaphoreTests
{
    [Fact]
    public async Task OnlyTheInstanceHoldingTheKeyExecutes()
    {
        var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(CacheServerSettings.GetCacheConnectionString());
        var semaphore = new jalridex.mdss.semaphore.SemaphoreService(new CacheWrapper(redis));
        var key = "Test-Instance-" + Guid.NewGuid();
        var keepAlive = TimeSpan.FromSeconds(15);

        // For a fresh key, the first Register succeeds and a second instance is refused while the
        // keep-alive lasts.
        Assert.True(await semaphore.Register(key, "first", keepAlive));
        Assert.False(await semaphore.Register(key, "second", keepAlive));

        // HandleExecution tells the registered holder to execute and any other instance to wait.
        Assert.Equal(jalridex.mdss.semaphore.SemaphoreResult.Execute, await semaphore.HandleExecution(key, "first", keepAlive));
        Assert.Equal(jalridex.mdss.semaphore.SemaphoreResult.Wait, await semaphore.HandleExecution(key, "second", keepAlive));
    }
}

