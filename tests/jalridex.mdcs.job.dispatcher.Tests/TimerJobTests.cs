/*
 * Runs each timer job and on-demand handler of the job dispatcher once against the shared fixture,
 * then checks the effect: a message on the bus, a row in Postgres, a hash-cache entry or a request
 * received by a local HTTP server. Jobs are resolved in a fresh DI scope and started directly.
 * Their bus traffic is caught on tap queues the test binds itself: Tap for plain messages and
 * Answer for RPCs that need a reply. Tests seed what a job reads into the fixture's in-memory
 * stores, the common and files databases or the cache, and undo it in finally blocks because the
 * fixture is shared by the collection.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Xunit;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.job.dispatcher.Tests;

/// <summary>
/// The timer jobs and on-demand handlers, resolved from the program's registrations against the local servers.
/// What a job sends on the bus is read from a queue of the test's own bound to the same exchange and routing key,
/// so the services that consume the real queue still get theirs.
/// </summary>
[Collection(nameof(ProgramFixture))]
public sealed class TimerJobTests(ProgramFixture fixture)
{
    /// <summary>
    /// Base address of the local central-management server; Received reads what it was sent from
    /// its /received endpoint.
    /// </summary>
    private const string CentralManagement = "http://127.0.0.1:8013";
    /// <summary>
    /// Upper bound on every wait for a tapped message, so a message that never arrives fails with a
    /// TimeoutException instead of hanging the run.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Each call resolves the job in a new scope and disposes that scope after one StartJob, so
    /// scoped services are not shared between runs.
    /// </summary>
    private async Task Run<TJob>() where TJob : IJob
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<TJob>().StartJob();
    }

    /// <summary>
    /// The action must finish its database work before its task completes, because the context is
    /// disposed with the scope right after.
    /// </summary>
    private async Task Db(Func<CommonDbContext, Task> action)
    {
        using var scope = fixture.Services.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<CommonDbContext>());
    }

    /// <summary>
    /// EventBusOptions keeps its exchange, exchange type, routing key and queue name non-public, so
    /// they are read by reflection; a property name that does not exist makes the null-forgiving
    /// GetProperty throw.
    /// </summary>
    private static string Read(EventBusOptions options, string name) =>
        (string)typeof(EventBusOptions).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(options)!;

    /// <summary>
    /// Copies the exchange, type and routing key under a random test_tap_ queue name, durable and
    /// auto-deleted, so the tap gets its own copy of each message while the real consumer's queue
    /// keeps getting its own.
    /// </summary>
    private static EventBusOptions TapOf(EventBusOptions options) =>
        new("test_tap_" + Guid.NewGuid().ToString("N")[..8], Read(options, "Exchange"), Read(options, "ExchangeType"), Read(options, "RoutingKey"),
            new QueueOptions(durable: true, autoDelete: true));

    /// <summary>
    /// The bus binds a queue only when publishing to it; a tap's queues (one per priority) take both routing-key forms.
    /// </summary>
    private static async Task Bind(EventBusOptions tap)
    {
        // A separate RabbitMQ connection from RABBITMQ_URI, used only to declare the bindings; the
        // connection closes when the method returns, but the bindings stay.
        var factory = new RabbitMQ.Client.ConnectionFactory { Uri = new Uri(Environment.GetEnvironmentVariable("RABBITMQ_URI")!) };
        await using var connection = await factory.CreateConnectionAsync();
        await using var channel = await connection.CreateChannelAsync();
        // One binding per priority queue for each routing-key form, the bare key and key_priority,
        // so a message published at any priority reaches the tap; with n priorities that makes 2n
        // bindings.
        foreach (var priority in Enum.GetValues<MessagePriority>())
        foreach (var routingKey in new[] { Read(tap, "RoutingKey"), $"{Read(tap, "RoutingKey")}_{priority}" })
            await channel.QueueBindAsync($"{Read(tap, "QueueName")}_{priority}", Read(tap, "Exchange"), routingKey);
    }

    /// <summary>
    /// Subscribes before binding, so no message is routed to the tap before anything consumes it.
    /// The returned source completes with the first message that passes match, or with any message
    /// when match is null; TrySetResult ignores the later ones.
    /// </summary>
    private async Task<TaskCompletionSource<T>> Tap<T>(EventBusOptions options, Func<T, bool>? match = null) where T : EventBusInternalMessage
    {
        // Continuations run asynchronously, so the awaiting test does not continue on the bus's
        // consumer callback.
        var seen = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var tap = TapOf(options);
        await fixture.Bus.Subscribe<T>(tap, (message, _) => { if (match?.Invoke(message) ?? true) seen.TrySetResult(message); return Task.CompletedTask; });
        await Bind(tap);
        return seen;
    }

    /// <summary>
    /// Works like Tap but as an RPC handler: it records the first request and replies with the same
    /// response object to every request.
    /// </summary>
    private async Task<TaskCompletionSource<T>> Answer<T, TResponse>(EventBusOptions options, TResponse response)
        where T : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        var seen = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var tap = TapOf(options);
        await fixture.Bus.SubscribeRpc<T, TResponse>(tap, (message, _) => { seen.TrySetResult(message); return Task.FromResult(response); });
        await Bind(tap);
        return seen;
    }

    [Fact]
    public async Task RetentionJobs_SendCleanupAndDeletionsFromTheStoredRetentionConfig()
    {
        // Answering the cleanup RPC lets the audit-retention job get a success reply while the
        // test records what it asked for.
        var cleanup = await Answer<CleanupLogsRpcEvent, RpcResponse>(JobDispatcherEvents.GetOptions("CleanupLogs"), new RpcResponse { Result = RpcResponse.ResultType.Success });
        var deleteScans = await Tap<DeleteScanEvent>(JobDispatcherEvents.GetOptions("DeleteScan"));
        var deleteRtpScans = await Tap<DeleteRtpScanEvent>(JobDispatcherEvents.GetOptions("DeleteRtpScan"));
        // 30 audit days, 10 report days and 5 real-time history days; the random id lets the
        // finally block delete only this row.
        var config = new RetentionConfig
        {
            Id = "test-" + Guid.NewGuid(), RetentionAuditDays = 30,
            ReportRetentionConfiguration = new ReportRetention { IsEnabled = true, RetentionDays = 10 },
            RtpHistoryRetentionConfiguration = new ReportRetention { IsEnabled = true, RetentionDays = 5 }
        };
        await Db(db => { db.RetentionsConfig.Add(config); return db.SaveChangesAsync(); });
        try
        {
            // The three retention jobs run in turn; their messages are awaited only afterwards,
            // since the taps already hold them.
            await Run<IAuditLogsRetentionJob>();
            await Run<IReportsRetentionJob>();
            await Run<IRtpHistoryRetentionJob>();

            // The cutoff must be 30 days before now, to within 0.01 day, about 14.4 minutes,
            // either side.
            Assert.InRange((await cleanup.Task.WaitAsync(Wait)).DeleteOlderThanDate, DateTime.UtcNow.AddDays(-30.01), DateTime.UtcNow.AddDays(-29.99));
            // The deletions are sent as the System user, not on behalf of a signed-in user.
            Assert.Equal("System", (await deleteScans.Task.WaitAsync(Wait)).UserInfo.UserId);
            Assert.Equal("System", (await deleteRtpScans.Task.WaitAsync(Wait)).UserInfo.UserId);
        }
        finally
        {
            await Db(db => db.RetentionsConfig.Where(r => r.Id == config.Id).ExecuteDeleteAsync());
        }
    }

    [Fact]
    public async Task DetectFinishedJobs_ReportAScanWithNothingLeftAsDiscoveredAndCompleted()
    {
        var discovered = await Tap<DiscoveryCompletedEvent>(JobDispatcherEvents.GetOptions("DiscoveryCompleted"));
        var completed = await Tap<ScanCompletedEvent>(JobDispatcherEvents.GetOptions(nameof(ScanCompletedEvent)));
        // A manual scan still scanning, with discovery done and no files seeded for it: the case
        // both detection jobs are expected to report as finished.
        var scan = new jalridex.mdss.core.infrastructure.ScanDto
        {
            Id = "scan-" + Guid.NewGuid().ToString("N")[..8], StorageId = "storage-1", ExecutionId = "run-1", ScanType = ScanType.Manual,
            ScanningState = ScanningState.Scanning, DiscoveryState = DiscoveryState.Done
        };
        fixture.Scans[scan.Id] = scan;
        try
        {
            // The discovery detector runs before the scan detector; both results are awaited only
            // after both jobs have run.
            await Run<IDetectFinishedDiscoveryJob>();
            await Run<IDetectFinishedScansJob>();

            var discovery = await discovered.Task.WaitAsync(Wait);
            // The finished state is compared as the raw number the event carries.
            Assert.Equal((scan.Id, 6), (discovery.ScanId, discovery.DiscoveryFinishedState));
            Assert.Equal(scan.Id, (await completed.Task.WaitAsync(Wait)).ScanId);
        }
        finally
        {
            fixture.Scans.TryRemove(scan.Id, out _);
        }
    }

    [Fact]
    public async Task TokenValidatorJob_AsksForExpiredRefreshTokensToBeDeleted()
    {
        // Replying success lets the job's RPC complete; only the request's Type is checked.
        var request = await Answer<DeleteRefreshTokenRpcEvent, DeleteRefreshTokenRpcResponse>(
            JobDispatcherEvents.GetOptions(nameof(DeleteRefreshTokenRpcEvent)), new DeleteRefreshTokenRpcResponse { Result = RpcResponse.ResultType.Success });

        await Run<ITokenValidatorJob>();

        Assert.Equal(DeleteRefreshTokenQueryType.ByExpiredTokens, (await request.Task.WaitAsync(Wait)).Type);
    }

    [Fact]
    public async Task RefreshWorkflowsTechnologiesJob_PublishesTheRefresh()
    {
        // The tap sees the refresh even though the real consumer also takes it.
        var refresh = await Tap<RefreshAllWorkflowsSupportedTechnologiesEvent>(JobDispatcherEvents.GetOptions(nameof(RefreshAllWorkflowsSupportedTechnologiesEvent)));

        await Run<IRefreshWorkflowsTechnologiesJob>();

        await refresh.Task.WaitAsync(Wait);
    }

    [Fact]
    public async Task DatabasePartitioningJob_CreatesAMissingMonthlyPartition()
    {
        // A partition name 35 months ahead, in the logs_yyyy_MM form, which the test drops first
        // and then expects the job to create.
        var partition = $"logs_{DateTime.UtcNow.AddMonths(35):yyyy_MM}";
        async Task<bool> Exists()
        {
            var found = false;
            // Counts pg_class rows with that relname. The interpolated string is a
            // FormattableString, so SqlQuery sends the partition as a parameter, and the int cast
            // and the Value alias are what SqlQuery<int> maps.
            await Db(async db => found = await db.Database.SqlQuery<int>($"SELECT count(*)::int AS \"Value\" FROM pg_class WHERE relname = {partition}").SingleAsync() == 1);
            return found;
        }
        // ExecuteSqlRawAsync takes the name literally, so it is quoted by hand; IF EXISTS lets the
        // drop succeed when the table is already absent.
        await Db(db => db.Database.ExecuteSqlRawAsync($"DROP TABLE IF EXISTS \"{partition}\""));
        // Confirms the precondition, so the later True can only come from the job.
        Assert.False(await Exists());

        await Run<IDatabasePartitioningJob>();

        Assert.True(await Exists());
    }

    [Fact]
    public async Task ThrottleQueueInterrogationJob_CachesEachThrottledQueuesDepth()
    {
        var cache = fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        // The depth key for the first priority of object_ready_for_scan_queue is set to -1 for one
        // minute, so a non-negative value after the run shows the job wrote a depth.
        var key = ThrottleQueueCacheKeys.GetKey("object_ready_for_scan_queue", Enum.GetValues<MessagePriority>()[0]);
        await cache.Set(key, -1, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });

        await Run<IThrottleQueueInterrogationJob>();

        Assert.True(await cache.Get<int>(key) >= 0);
    }

    [Fact]
    public async Task ReEncryptionSagaCleanupJob_FailsASagaStuckInProgress()
    {
        // In progress since 20 minutes ago, which the test expects the cleanup job to treat as
        // stuck and mark failed.
        var saga = new ReEncryptionSaga { Id = Guid.NewGuid().ToString(), Status = ReEncryptionSagaStatus.InProgress, StartTime = DateTime.UtcNow.AddMinutes(-20) };
        using (var scope = fixture.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IReEncryptionSagaRepository>().Add(saga);

        await Run<IReEncryptionSagaCleanupJob>();

        using (var scope = fixture.Services.CreateScope())
            Assert.Equal(ReEncryptionSagaStatus.Failed, (await scope.ServiceProvider.GetRequiredService<IReEncryptionSagaRepository>().GetById(saga.Id))!.Status);
    }

    [Fact]
    public async Task StatisticsOnDemand_IsAcknowledgedToTheOrchestrator()
    {
        var acknowledgement = await Tap<StatisticsAcknowledgementEvent>(JobDispatcherEvents.GetOptions(nameof(StatisticsAcknowledgementEvent)));
        var identifier = Guid.NewGuid().ToString();

        // Published straight onto the bus for a scan id that no seeded scan uses; the handler must
        // still send a successful acknowledgement carrying the same identifier.
        await fixture.Bus.Publish(new GenerateScanStatisticsEvent { ScanId = "scan-none", IsOrchestrated = true, ShouldRefreshDailyStats = false, StatisticsIdentifier = identifier, TenantId = "" },
            JobDispatcherEvents.GetOptions(nameof(GenerateScanStatisticsEvent)));

        var received = await acknowledgement.Task.WaitAsync(Wait);
        Assert.Equal((identifier, StatisticsEventType.ScanStatistics, true), (received.StatisticsIdentifier, received.EventType, received.IsSuccess));
    }

    [Fact]
    public async Task GraphSubscriptionRpc_AnswersDeleteAndRejectsAnUnknownAction()
    {
        var options = JobDispatcherEvents.GetOptions(nameof(GraphSubscriptionEvent));
        // A minimal request that differs only in its action.
        GraphSubscriptionEvent Request(GraphSubscriptionActionType action) => new() { ScanId = "scan-none", ActionType = action, TenantId = "" };

        var deleted = await fixture.Bus.PublishRpc<GraphSubscriptionEvent, GraphSubscriptionRpcResponse>(Request(GraphSubscriptionActionType.Delete), options);
        // Casting 99 gives an action value the handler must reject with an Error result, not with
        // an exception.
        var unknown = await fixture.Bus.PublishRpc<GraphSubscriptionEvent, GraphSubscriptionRpcResponse>(Request((GraphSubscriptionActionType)99), options);

        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
        Assert.Equal(RpcResponse.ResultType.Error, unknown.Result);
    }

    [Fact]
    public async Task AutodiscoveryOnDemand_StartsDiscoveryOfTheAccount()
    {
        var started = await Tap<StartAccountAutodiscoveryEvent>(JobDispatcherEvents.GetOptions(nameof(StartAccountAutodiscoveryEvent)));
        var accountId = "account-" + Guid.NewGuid().ToString("N")[..8];

        // The account id is not in fixture.Accounts, so the fixture's account handler answers with
        // an account that has autodiscovery on.
        await fixture.Bus.Publish(new StartAutodiscoveryJobOnDemandEvent { AccountId = accountId, TenantId = "" },
            JobDispatcherEvents.GetOptions(nameof(StartAutodiscoveryJobOnDemandEvent)));

        Assert.Equal(accountId, (await started.Task.WaitAsync(Wait)).AccountId);
    }

    [Fact]
    public async Task TelemetryConfigRpc_ReturnsTheStoredConfig()
    {
        var collector = new jalridex.optel.OptelCollectorEndpoint { EndpointUrl = "http://127.0.0.1:4317", Protocol = jalridex.optel.OptelCollectorEndpointProtocol.GRPC };
        // A telemetry_config settings row with one collector used for both metrics and traces.
        var stored = new Settings
        {
            Id = Guid.NewGuid().ToString(), Key = "telemetry_config",
            Value = JsonSerializer.Serialize(new jalridex.optel.TelemetryConfig { IsEnabled = false, AutoInstrumentation = false, OptelCollectors = [new() { MetricEndpoint = collector, TraceEndpoint = collector }] })
        };
        await Db(db => { db.Settings.Add(stored); return db.SaveChangesAsync(); });
        try
        {
            // The handler is reached through explicit options, with queue, exchange, type and
            // routing key given by hand rather than through JobDispatcherEvents.
            var response = await fixture.Bus.PublishRpc<jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent, jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse>(
                new jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent { TenantId = "" },
                new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null)));

            Assert.Equal(RpcResponse.ResultType.Success, response.Result);
            // The single collector returned must be the one stored.
            Assert.Equal(collector.EndpointUrl, Assert.Single(response.TelemetryConfig!.OptelCollectors).TraceEndpoint.EndpointUrl);
        }
        finally
        {
            await Db(db => db.Settings.Where(s => s.Id == stored.Id).ExecuteDeleteAsync());
        }
    }

    /// <summary>
    /// Enrolment is what the jobs read: the on-premises deployment type and an enrolled OCM row. Enrolling through the
    /// OCM pipeline needs a valid licence, which this environment does not have, so the row it would write is stored here.
    /// </summary>
    [Fact]
    public async Task EnrolledInstance_ReportsAndHeartbeatsToCentralManagement()
    {
        var deploymentId = "dep-" + Guid.NewGuid().ToString("N")[..8];
        // Enrolled but Disconnected, with zero connection and sync times and CmVersion 8, so the
        // Cm8 report job is exercised first; the api key and deployment id are unique per run.
        var ocm = new OcmInformation
        {
            Id = Guid.NewGuid().ToString(), ServerApi = CentralManagement, ApiKey = "key-" + deploymentId, DeploymentId = deploymentId, CmVersion = "8",
            EnrollStatus = EnrollStatus.Enrolled, ConnectionStatus = ConnectionStatus.Disconnected, LastServerConnection = 0, LastConfigurationSync = 0
        };
        // The value is stored as JSON, hence the quotes inside the string.
        var deploymentType = new Settings { Id = Guid.NewGuid().ToString(), Key = "deployment_type", Value = "\"OnPremises\"" };
        await Db(db => { db.Settings.Add(deploymentType); db.OcmInformation.Add(ocm); return db.SaveChangesAsync(); });
        try
        {
            await Run<ICm8ReportJob>();
            // A report reaching the server flips the stored status to Connected.
            Assert.Equal(ConnectionStatus.Connected, (await StoredOcm(ocm.Id)).ConnectionStatus);
            // Only requests whose path carries this run's deployment id are counted.
            var cm8 = await Received(r => r.Path.StartsWith($"/console/{deploymentId}/"));
            Assert.Contains(cm8, r => r is { Method: "POST", Path: var p } && p.EndsWith("/v1/system_status") && r.ApiKey == ocm.ApiKey);
            Assert.Contains(cm8, r => r is { Method: "PUT", Path: var p } && p.EndsWith("/license"));

            var agentToken = "agent-" + deploymentId;
            // Switches the row to CmVersion 10 with an agent token and instance id, and back to
            // Disconnected, so the Connected check at the end reflects the version-10 jobs.
            await Db(db => db.OcmInformation.Where(o => o.Id == ocm.Id).ExecuteUpdateAsync(s => s
                .SetProperty(o => o.CmVersion, "10").SetProperty(o => o.AgentToken, agentToken).SetProperty(o => o.InstanceId, "instance-" + deploymentId)
                .SetProperty(o => o.ConnectionStatus, ConnectionStatus.Disconnected)));
            await Run<ICm10HeartbeatJob>();
            await Run<ICm10ReportJob>();
            // The token refresh can store a different agent token, so the stored value is read
            // after both jobs and requests are matched under either token.
            var refreshedToken = (await StoredOcm(ocm.Id)).AgentToken;
            var cm10 = await Received(r => r.ApiKey == agentToken || r.ApiKey == refreshedToken);
            // The refresh request goes out under the original agent token.
            Assert.Contains(cm10, r => r is { Method: "POST", Path: "/fscan/api/v2/token/refresh" } && r.ApiKey == agentToken);
            // The heartbeat must use whatever token is stored after the refresh.
            Assert.Contains(cm10, r => r is { Method: "POST", Path: "/fscan/api/v2/instance/heartbeat" } && r.ApiKey == refreshedToken);
            // The health report is matched by method and path only.
            Assert.Contains(cm10, r => r is { Method: "POST", Path: "/fscan/api/v2/instance/health" });
            Assert.Equal(ConnectionStatus.Connected, (await StoredOcm(ocm.Id)).ConnectionStatus);
        }
        finally
        {
            await Db(async db =>
            {
                await db.OcmInformation.Where(o => o.Id == ocm.Id).ExecuteDeleteAsync();
                await db.Settings.Where(s => s.Id == deploymentType.Id).ExecuteDeleteAsync();
            });
        }
    }

    [Fact]
    public async Task RtpPollingScanJob_StartsDiscoveryOfAnEnabledRealTimeScanThatIsNotRunning()
    {
        var storage = AddStorage();
        // A real-time-process scan in Running state with real-time enabled; the tap accepts only a
        // start for this scan id, because the job may start other tests' scans too.
        var scan = AddScan(storage, ScanType.RealtimeProcess, ScanningState.Running, realTime: true);
        var started = await Tap<jalridex.mdss.discovery.StartDiscoveryEvent>(jalridex.mdss.discovery.DiscoveryEvents.GetOptions("StartDiscoveryEvent"), e => e.ScanId == scan.Id);
        var cache = fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        // The value stored under this hash-cache key is saved, forced to true for a minute, and
        // put back in finally.
        const string licence = "MDSS-Cache-License-Validation-Status";
        var recorded = await cache.Get<bool>(licence);
        await cache.Set(licence, true, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });
        try
        {
            await Run<IRtpPollingScanJob>();

            // The start must carry storage-level discovery information.
            Assert.IsType<jalridex.mdss.discovery.StorageDiscoveryInformation>((await started.Task.WaitAsync(Wait)).DiscoveryInformation);
        }
        finally
        {
            await cache.Set(licence, recorded, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });
            await Remove(storage);
        }
    }

    [Fact]
    public async Task ResetStuckProcessesJob_MarksAFileStuckAfterDiscoveryAsFailed()
    {
        var storage = AddStorage();
        var scan = AddScan(storage, ScanType.Manual, ScanningState.Running);
        // Discovery started an hour beyond MarkStuckFilesAsFailedTime, a clear margin past the
        // threshold.
        var fileId = await AddFile(scan, ProcessingState.NotStarted, DateTime.UtcNow - EnvironmentVariable.MarkStuckFilesAsFailedTime - TimeSpan.FromHours(1));
        try
        {
            await Run<IResetStuckProcessesJob>();

            var stored = await StoredFile(fileId);
            // A NotStarted file with no streaming start is failed as stuck after discovery.
            Assert.Equal((ProcessingState.Failed, "File processing is stuck after discovery"), (stored.ProcessingState, stored.ExceptionDetails));
        }
        finally
        {
            await RemoveFile(fileId);
            await Remove(storage);
        }
    }

    [Fact]
    public async Task ResetStuckProcessesJob_MarksAReQueuedFileStuckAtStreamingAsFailed()
    {
        var storage = AddStorage();
        var scan = AddScan(storage, ScanType.Manual, ScanningState.Running);
        // One past time serves for both discovery and streaming start.
        var stuckSince = DateTime.UtcNow - EnvironmentVariable.MarkStuckFilesAsFailedTime - TimeSpan.FromHours(1);
        var fileId = await AddFile(scan, ProcessingState.Queued, stuckSince);
        // Setting StreamingStartedTime on a Queued file moves it from the after-discovery case to
        // the at-streaming case, as the different ExceptionDetails show.
        await Files(db => db.Files.Where(f => f.Id == fileId).ExecuteUpdateAsync(s => s.SetProperty(f => f.StreamingStartedTime, stuckSince)));
        try
        {
            await Run<IResetStuckProcessesJob>();

            var stored = await StoredFile(fileId);
            Assert.Equal((ProcessingState.Failed, "File processing is stuck at streaming"), (stored.ProcessingState, stored.ExceptionDetails));
        }
        finally
        {
            await RemoveFile(fileId);
            await Remove(storage);
        }
    }

    [Fact]
    public async Task ResetStuckProcessesJob_ChecksTheFilesThatFollowAFullPageWithAMarkedFile()
    {
        var storage = AddStorage();
        var scan = AddScan(storage, ScanType.Manual, ScanningState.Running);
        // A page holds 1000 files: of 1001 fresh files, discovered in turn, the first and the last are stuck at streaming.
        var ids = new List<string>();
        // 1001 files one millisecond apart in discovery time keep a fixed order; at 1000 a page,
        // the last file lands alone on a second page.
        for (var i = 0; i < 1001; i++)
            ids.Add(await AddFile(scan, ProcessingState.NotStarted, DateTime.UtcNow.AddHours(-1).AddMilliseconds(i)));
        // The first file of the full page and the single file after it.
        var stuck = new[] { ids[0], ids[^1] };
        var stuckSince = DateTime.UtcNow - EnvironmentVariable.MarkStuckFilesAsFailedTime - TimeSpan.FromHours(1);
        // Both are marked as streaming since well past the threshold.
        await Files(db => db.Files.Where(f => stuck.Contains(f.Id)).ExecuteUpdateAsync(s => s.SetProperty(f => f.StreamingStartedTime, stuckSince)));
        try
        {
            await Run<IResetStuckProcessesJob>();

            // Both must be Failed, so the job went on past the first full page.
            Assert.Equal((ProcessingState.Failed, ProcessingState.Failed), ((await StoredFile(stuck[0])).ProcessingState, (await StoredFile(stuck[1])).ProcessingState));
        }
        finally
        {
            // Deletes all 1001 files one by one, each with its identity and in its own scope.
            foreach (var id in ids)
                await RemoveFile(id);
            await Remove(storage);
        }
    }

    [Fact]
    public async Task ReprocessFailedObjectsJob_ResetsAFailedFileAndSendsItBackToDiscovery()
    {
        var storage = AddStorage();
        // Real-time enabled, with a file that failed remediation an hour ago.
        var scan = AddScan(storage, ScanType.RealTime, ScanningState.Running, realTime: true);
        var fileId = await AddFile(scan, ProcessingState.FailedRemediation, DateTime.UtcNow.AddHours(-1));
        // Only a start for this scan with object-level information counts.
        var sent = await Tap<jalridex.mdss.discovery.StartDiscoveryEvent>(jalridex.mdss.discovery.DiscoveryEvents.GetOptions("StartDiscoveryEvent"),
            e => e.ScanId == scan.Id && e.DiscoveryInformation is jalridex.mdss.discovery.ObjectDiscoveryInformation);
        try
        {
            await Run<IReprocessFailedObjectsJob>();

            // The tap's filter already checked the type, so this cast cannot fail.
            var information = (jalridex.mdss.discovery.ObjectDiscoveryInformation)(await sent.Task.WaitAsync(Wait)).DiscoveryInformation;
            // The rediscovery names the failed file in ObjectMetadata.
            Assert.Contains(fileId, information.ObjectMetadata);
            Assert.Equal(jalridex.mdss.discovery.ObjectDiscoveryType.Rediscovery, information.ObjectDiscoveryType);
            // The file is reset to Queued in the database.
            Assert.Equal(ProcessingState.Queued, (await StoredFile(fileId)).ProcessingState);
        }
        finally
        {
            await RemoveFile(fileId);
            await Remove(storage);
        }
    }

    [Fact]
    public async Task StatisticsJobs_ChartRunningScansWorkflowStatsOfCompletedOnesAndStoreDailyStats()
    {
        var storage = AddStorage();
        // One running and one completed scan of the same storage: the chart event is expected for
        // the storage and the snapshot query for the completed scan.
        var running = AddScan(storage, ScanType.Manual, ScanningState.Running);
        var completed = AddScan(storage, ScanType.Manual, ScanningState.Completed);
        var chart = await Tap<ComputeChartDataApiEvent>(jalridex.mdss.eventbus.Events.GetOptions(nameof(ComputeChartDataApiEvent)), e => e.StorageId == storage.Id);
        // Replies success with an empty snapshot list.
        var snapshots = await Answer<GetScanWorkflowSnapshotsFromScanEvent, GetScanWorkflowSnapshotsFromScanRpcResponse>(
            JobDispatcherEvents.GetOptions(nameof(GetScanWorkflowSnapshotsFromScanEvent)), new GetScanWorkflowSnapshotsFromScanRpcResponse { Result = RpcResponse.ResultType.Success, ScanWorkflowSnapshots = [] });
        var updated = await Tap<UpdateWorkflowSnapShotsRemediationsStatisticsEvent>(JobDispatcherEvents.GetOptions(nameof(UpdateWorkflowSnapShotsRemediationsStatisticsEvent)));
        try
        {
            await Run<IStatisticsJob>();
            await Run<IWorkflowStatisticsJob>();
            await Run<IStatisticsRetroactiveJob>();

            await chart.Task.WaitAsync(Wait);
            Assert.Equal(completed.Id, (await snapshots.Task.WaitAsync(Wait)).ScanId);
            await updated.Task.WaitAsync(Wait);
            var daily = false;
            // The daily stats of the completed scan are written to the files database; Remove
            // deletes them in finally.
            await Files(async db => daily = await db.DailyScanStats.AnyAsync(d => d.ScanId == completed.Id));
            Assert.True(daily);
        }
        finally
        {
            await Remove(storage);
        }
    }

    [Fact]
    public async Task DeleteEmptyFoldersJob_SendsTheRemediationForAScanWhoseWorkflowEnablesIt()
    {
        var storage = AddStorage();
        // An MTH scan in the IN_PROGRESS state.
        var scan = AddScan(storage, ScanType.MTH, ScanningState.IN_PROGRESS);
        // The workflow id matches the scan's, with one enabled DeleteEmptyFolder remediation.
        var workflow = new WorkflowDto
        {
            Id = scan.WorkflowId!, Name = "Test workflow", IsIdentityScanningEnabled = false, Filters = new FiltersDto(),
            Remediations = [new RemediationDto { Id = "r1", WorkflowId = scan.WorkflowId!, IsEnabled = true, Configuration = "{}", Type = RemediationType.DeleteEmptyFolder, HandlingType = default }]
        };
        // The returned source is not kept; the reply is what the job needs.
        await Answer<GetSingleWorkflowEvent, GetWorkflowRpcResponse>(JobDispatcherEvents.GetOptions(nameof(GetSingleWorkflowEvent)),
            new GetWorkflowRpcResponse { Result = RpcResponse.ResultType.Success, Workflow = workflow });
        var delete = await Answer<DeleteEmptyFoldersEvent, DeleteEmptyFoldersRpcResponse>(JobDispatcherEvents.GetOptions(nameof(DeleteEmptyFoldersEvent)),
            new DeleteEmptyFoldersRpcResponse { Result = RpcResponse.ResultType.Success });
        try
        {
            await Run<IDeleteEmptyFoldersJob>();

            var sent = await delete.Task.WaitAsync(Wait);
            // The request names this scan and this storage and leaves ShouldDeleteEntries false.
            Assert.Equal((scan.Id, storage.Id, false), (sent.Scan.Id, sent.Storage.Id, sent.ShouldDeleteEntries));
        }
        finally
        {
            await Remove(storage);
        }
    }

    [Fact]
    public async Task EngineJobs_CacheHealthStatusAndWorkflowRulesOfAnOnPremisesInstance()
    {
        // An MdCore instance pointed at the scan engine that Engine starts once for the run.
        var instance = new ScanInstanceDto { Id = "instance-" + Guid.NewGuid().ToString("N")[..8], ScanPoolId = "pool-1", Url = await Engine.Value, ApiKey = "key", ScanInstanceType = ScanInstanceTypeDto.MdCore };
        // The instance-list RPC returns only this instance.
        await Answer<GetMultipleScanInstancesEvent, GetMultipleScanInstancesRpcResponse>(JobDispatcherEvents.GetOptions(JobDispatcherEvents.GetMultipleScanInstances),
            new GetMultipleScanInstancesRpcResponse { Result = RpcResponse.ResultType.Success, ScanInstances = [instance] });
        var cache = fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService();

        await Run<IScanInstanceHealthStatusJob>();
        await Run<IWorkflowRulesJob>();

        // Health status is cached per instance id and must include a scan queue.
        Assert.NotNull((await cache.Get<jalridex.mdcs.scanning.ScanInstanceHealthStatus>($"ScanInstanceHealthStatus-{instance.Id}"))?.ScanQueue);
        // Workflow rules are cached per instance id and must not be empty.
        Assert.NotEmpty((await cache.Get<List<jalridex.mdcs.scanning.CoreWorkflowRule>>($"WorkflowRules-{instance.Id}"))!);
    }

    [Fact]
    public async Task ScheduledScansJob_StartsTheScanOfATriggersLastFiring()
    {
        var start = await Answer<StartScanEvent, StartScanRpcResponse>(JobDispatcherEvents.GetOptions(JobDispatcherEvents.StartScan),
            new StartScanRpcResponse { Result = RpcResponse.ResultType.Success });
        await Answer<GetSingleWorkflowEvent, GetWorkflowRpcResponse>(JobDispatcherEvents.GetOptions(nameof(GetSingleWorkflowEvent)),
            new GetWorkflowRpcResponse { Result = RpcResponse.ResultType.Success });
        // Sets the licence status under its cache key to true for one minute.
        await fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService().Set("MDSS-Cache-License-Validation-Status", true,
            new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });
        var scheduleId = "sched-" + Guid.NewGuid().ToString("N")[..8];

        // A trigger that fires once: its only firing is its last, with no next fire time.
        await fixture.Scheduler.ScheduleJob(Quartz.JobBuilder.Create<ScheduledScansJob>().WithIdentity($"{scheduleId} Minutely ").Build(),
            Quartz.TriggerBuilder.Create().StartNow().Build());

        // The job identity is the schedule id followed by the pattern name, and the started scan
        // must carry that id back.
        Assert.Equal(scheduleId, (await start.Task.WaitAsync(Wait)).ScanScheduleId);
    }

    [Theory]
    [InlineData(RecurrencePatternDto.RecurrencePatternType.Hourly)]
    [InlineData(RecurrencePatternDto.RecurrencePatternType.Minutely)]
    [InlineData(RecurrencePatternDto.RecurrencePatternType.Daily)]
    public void TriggerBuilder_StartsAnHourlyMinutelyOrDailyScheduleAtItsNextRun(RecurrencePatternDto.RecurrencePatternType type)
    {
        // Hourly, minutely or daily each get their own unit; any other type would fall to the
        // daily unit.
        var unit = type switch { RecurrencePatternDto.RecurrencePatternType.Hourly => TimeSpan.FromHours(1), RecurrencePatternDto.RecurrencePatternType.Minutely => TimeSpan.FromMinutes(1), _ => TimeSpan.FromDays(1) };
        // Hourly and daily runs fall on the creation minute, minutely ones on the creation second.
        var tick = type == RecurrencePatternDto.RecurrencePatternType.Minutely ? TimeSpan.FromSeconds(1) : TimeSpan.FromMinutes(1);
        // Truncates a time to the tick, so with a one-minute tick 10:42:37 becomes 10:42:00.
        DateTime ToTick(DateTime time) => new(time.Ticks - time.Ticks % tick.Ticks, DateTimeKind.Utc);
        // Offsets of 1/60 to 59/60 of a unit spread the creation time across the whole unit.
        for (var part = 1; part < 60; part++)
        {
            // Every 3 units, created 5 units and part sixtieths of one ago: the next run is 6 units after creation.
            var now = DateTime.UtcNow;
            // With Minutely and part 30, creation was 5.5 minutes ago; every 3 minutes gives runs
            // at 3 and 6 minutes after creation, and 6 is the first still ahead, half a minute
            // from now.
            var schedule = new ScheduledScanDto
            {
                Id = "s1", Name = "Test schedule", StorageId = "storage-1", UserId = "u1", WorkflowId = "wf-1", CreatedAt = now - 5 * unit - part * unit / 60,
                RecurrencePattern = new RecurrencePatternDto
                {
                    Type = type, HourlyRecurrence = new HourlyRecurrenceDto { EveryNumberOfHours = 3 }, MinutelyRecurrence = new MinutelyRecurrenceDto { EveryNumberOfMinutes = 3 },
                    DailyRecurrence = new DailyRecurrenceDto { EveryNumberOfDays = 3 }
                }
            };
            // now.DayOfWeek is passed as the day of week; only the built trigger's StartTimeUtc is
            // compared.
            var start = new TriggerBuilder().Build(new ScheduleBuilder().BuildSchedule(schedule), schedule, now.DayOfWeek).StartTimeUtc.UtcDateTime;
            // Not checked when the clock passed a tick while the trigger was built.
            if (DateTime.UtcNow.Ticks / tick.Ticks == now.Ticks / tick.Ticks)
                Assert.Equal(ToTick(schedule.CreatedAt + 6 * unit), ToTick(start));
        }
    }

    /// <summary>
    /// Started on first use and shared by every test that needs it. A free loopback port is found
    /// by binding port 0, the listener is released, and the scan engine's Main runs on that port in
    /// the background.
    /// </summary>
    private static readonly Lazy<Task<string>> Engine = new(async () =>
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _ = Task.Run(() => ScanEngine.Program.Main([port.ToString()]));
        var url = $"http://127.0.0.1:{port}";
        using var http = new HttpClient();
        // Polls /version up to 50 times, 200 ms apart, about 10 seconds in all; any HTTP reply
        // ends the wait, and the url is returned whether or not one came.
        for (var i = 0; i < 50; i++)
        {
            try { await http.GetAsync(url + "/version"); break; } catch (HttpRequestException) { await Task.Delay(200); }
        }
        return url;
    });

    /// <summary>
    /// A fresh SMB storage in the fixture's storage store under a random id; Remove takes it out
    /// again.
    /// </summary>
    private NewStorage AddStorage()
    {
        var storage = new NewStorage
        {
            Id = "storage-" + Guid.NewGuid().ToString("N")[..8], Name = "Test storage", StorageStatus = new NewStorageStatus(),
            StorageType = new NewStorageType { Name = "SMB", ProtocolType = StorageProtocolType.Smb }
        };
        fixture.Storages[storage.Id] = storage;
        return storage;
    }

    /// <summary>
    /// A scan of the storage started a minute ago, whose workflow id is built from the storage id;
    /// real-time is local and enabled only when realTime is set.
    /// </summary>
    private ScanDto AddScan(NewStorage storage, ScanType type, ScanningState state, bool realTime = false)
    {
        var scan = new ScanDto
        {
            Id = "scan-" + Guid.NewGuid().ToString("N")[..8], StorageId = storage.Id, WorkflowId = "wf-" + storage.Id, ExecutionId = "run-1", ScanType = type,
            ScanningState = state, DiscoveryState = DiscoveryState.None, StartTime = DateTime.UtcNow.AddMinutes(-1), TenantId = "",
            ScanConfigDto = new ScanConfigDto { RealTimeScanConfig = new RealTimeScanConfigDto { IsEnabled = realTime, HandlingType = RealTimeHandlingType.Local } }
        };
        fixture.Scans[scan.Id] = scan;
        return scan;
    }

    /// <summary>
    /// The storage and its scans leave the stores, and the daily stats the periodic statistics job made of them go.
    /// </summary>
    private async Task Remove(NewStorage storage)
    {
        fixture.Storages.TryRemove(storage.Id, out _);
        // The scan ids are collected before removal, since they are still needed to delete the
        // daily stats.
        var scanIds = fixture.Scans.Values.Where(s => s.StorageId == storage.Id).Select(s => s.Id).ToList();
        foreach (var id in scanIds)
            fixture.Scans.TryRemove(id, out _);
        await Files(db => db.DailyScanStats.Where(d => scanIds.Contains(d.ScanId)).ExecuteDeleteAsync());
    }

    private async Task Files(Func<FilesDbContext, Task> action)
    {
        using var scope = fixture.Services.CreateScope();
        await action(scope.ServiceProvider.GetRequiredService<FilesDbContext>());
    }

    /// <summary>
    /// Writes the file and its ObjectIdentity in one SaveChanges; the identity id is "oi" plus the
    /// file id, which RemoveFile relies on to find it.
    /// </summary>
    private async Task<string> AddFile(ScanDto scan, ProcessingState state, DateTime discoveryStarted)
    {
        var id = "file-" + Guid.NewGuid().ToString("N")[..8];
        var now = DateTime.UtcNow;
        await Files(db =>
        {
            db.ObjectIdentity.Add(new ObjectIdentity
            {
                Id = "oi" + id, StorageId = scan.StorageId, LastModifiedTime = now, StorageObjectHash = "h", Path = "/a.txt", ProcessingType = ProcessingType.OnDemand,
                Type = ObjectIdentityType.Original, ObjectIdentityHash = "oih" + id, CreatedAt = now, LastUpdated = now, TenantId = ""
            });
            // Created and DiscoveryStarted both take discoveryStarted, the time the stuck-file
            // tests put past the threshold.
            db.Files.Add(new jalridex.mdss.database.common.File
            {
                Id = id, ScanId = scan.Id, StorageId = scan.StorageId, Name = "a.txt", Path = "/a.txt", Hash = "h", ObjectStorageMetadata = "{}", Size = 3,
                LastModified = now, StorageLocation = "/", PathForDisplay = "/a.txt", ObjectIdentityId = "oi" + id, ObjectIdentityHash = "oih" + id,
                ProgressUpload = 0, ProgressScan = 0, ProcessingState = state, Created = discoveryStarted, DiscoveryStarted = discoveryStarted,
                DiscoveryStartedDaySec = 0, ScanCompletedTime = DateTimeHelper.MinValueUtc, CreatedAt = now, LastUpdated = now, TenantId = ""
            });
            return db.SaveChangesAsync();
        });
        return id;
    }

    private async Task<jalridex.mdss.database.common.File> StoredFile(string id)
    {
        jalridex.mdss.database.common.File? stored = null;
        // SingleAsync throws when no file has the id, so a missing row fails the test here.
        await Files(async db => stored = await db.Files.AsNoTracking().SingleAsync(f => f.Id == id));
        return stored!;
    }

    /// <summary>
    /// The file goes first, then its identity, found by the same "oi" prefix AddFile used.
    /// </summary>
    private Task RemoveFile(string id) => Files(async db =>
    {
        await db.Files.Where(f => f.Id == id).ExecuteDeleteAsync();
        await db.ObjectIdentity.Where(o => o.Id == "oi" + id).ExecuteDeleteAsync();
    });

    private async Task<OcmInformation> StoredOcm(string id)
    {
        OcmInformation? stored = null;
        await Db(async db => stored = await db.OcmInformation.AsNoTracking().SingleAsync(o => o.Id == id));
        return stored!;
    }

    /// <summary>
    /// One request as the server's /received endpoint lists it; web serializer defaults map its
    /// camelCase JSON names.
    /// </summary>
    private sealed record Request(string Method, string Path, Dictionary<string, string> Headers)
    {
        /// <summary>
        /// The api-key header, or null when the request had none.
        /// </summary>
        public string? ApiKey => Headers.GetValueOrDefault("api-key");
    }

    /// <summary>
    /// Fetches every request the server recorded and filters them here, so the caller's predicate
    /// must single out this run's requests.
    /// </summary>
    private static async Task<List<Request>> Received(Func<Request, bool> match)
    {
        using var http = new HttpClient();
        var all = await http.GetFromJsonAsync<List<Request>>(CentralManagement + "/received", new JsonSerializerOptions(JsonSerializerDefaults.Web));
        return all!.Where(match).ToList();
    }
}
