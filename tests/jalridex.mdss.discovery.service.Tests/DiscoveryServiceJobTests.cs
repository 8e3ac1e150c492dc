/*
 * Starts the discovery service once per test process and drives its jobs through a real broker and
 * cache. Create reflects into the service's Program, gives it the test's event bus factory, runs
 * its Configure methods, ensures the database schema, and subscribes test listeners before calling
 * OnStarted. The listeners stand in for neighbouring services: objects ready for scanning, Smb
 * discovery and download requests, scan-update RPCs. They complete the static
 * TaskCompletionSources keyed by object or scan id, or record updates. Seed caches a scan with its
 * storage, account, workflow and snapshot under a fresh id, so tests sharing the service don't
 * collide.
 */
using System.Reflection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.discovery;
using jalridex.mdss.discovery.service;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;
using Xunit;

namespace jalridex.mdss.discovery.service.Tests;

/// <summary>
/// Runs the jobs through the program's own registrations against the local RabbitMQ and Redis (.ci/servers.sh).
/// </summary>
public class DiscoveryServiceJobTests
{
    /// <summary>
    /// Keyed by object id. The test and the listener both use GetOrAdd, so whichever comes first
    /// creates the source. A message arriving before the test awaits still completes it, and
    /// TrySetResult ignores repeated deliveries.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, TaskCompletionSource<ObjectReadyForScanEvent>> Ready = new();
    /// <summary>
    /// Keyed by scan id. The listener completes every entry whose key ScanMetadata contains, so a
    /// test must register its id before publishing.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, TaskCompletionSource<RequestDiscoveryEvent>> Requested = new();
    /// <summary>
    /// Every scan-update RPC request, in arrival order. It is never cleared, so tests filter it by
    /// scan id.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentQueue<UpdateScanEvent> Updates = new();
    /// <summary>
    /// Lazy runs Create once, and every test shares the resulting provider and bus. If Create
    /// faults, that faulted task is the cached value, and every later Start fails the same way.
    /// </summary>
    private static readonly Lazy<Task<(ServiceProvider Services, EventBus Bus)>> Shared = new(Create);

    private static Task<(ServiceProvider Services, EventBus Bus)> Start() => Shared.Value;

    private static async Task<(ServiceProvider Services, EventBus Bus)> Create()
    {
        // The field is set before any Configure method runs, so registrations that read it get
        // this same factory instance.
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig("RABBITMQ_DISCOVERY_PREFETCH_COUNT"));
        var program = typeof(DiscoveryService).Assembly.GetType("jalridex.mdss.discovery.service.Program")!;
        program.GetField("_eventBusFactory", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, factory);
        // There is no host here, so logging is added by hand. A HostingEnvironment is built
        // directly so ConfigureCache sees the Production name.
        var services = new ServiceCollection().AddLogging();
        services.ConfigureCache(new HostingEnvironment { EnvironmentName = "Production" });
        // The methods are invoked in the listed order, with a null target because they are static.
        // A renamed method makes GetMethod return null, and the null-forgiving call then throws.
        foreach (var name in new[] { "ConfigureEventBus", "ConfigureDbProviders", "ConfigureAudit", "ConfigureLogging", "ConfigureUtils",
                     "ConfigureDiscoveryFactories", "ConfigureServices", "ConfigureHelpers", "ConfigureMediatR" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        // DiscoveryService is a singleton, so the instance started below is the one later tests
        // resolve.
        services.AddSingleton<IDiscoveryService, DiscoveryService>();
        services.AddMdssTelemetry();
        var provider = services.BuildServiceProvider();
        // The context is resolved inside a scope that is disposed right after the schema check, so
        // it does not stay alive in the root provider.
        using (var scope = provider.CreateScope())
            await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync();
        // A fanout exchange copies each message to every bound queue. This private test queue
        // therefore sees objects sent to scanning_high without taking them from other consumers.
        // Only that exchange is bound, which is why tests publish with MessagePriority.High.
        var readyOptions = EventBusOptions.ForFanoutSubscriber("test_object_ready", "scanning_high", new FanoutSubscriberQueueOptions());
        // The subscriber queue is declared before Subscribe consumes from it.
        await bus.InitializeSubscriberQueues([readyOptions]);
        await bus.Subscribe<ObjectReadyForScanEvent>(readyOptions,
            (m, _) => { Ready.GetOrAdd(m.ObjectId, _ => new()).TrySetResult(m); return Task.CompletedTask; });
        // The test takes the place of the Smb protocol worker. It listens on the queue the service
        // routes Smb discovery requests to.
        await bus.Subscribe<RequestDiscoveryEvent>(DiscoveryEvents.GetDirectEventBusOptions("request_discovery_Smb_queue", "discovery_storage_discovery", "request_discovery_Smb"),
            (m, _) => { foreach (var r in Requested.Where(r => m.ScanMetadata.Contains(r.Key))) r.Value.TrySetResult(m); return Task.CompletedTask; });
        // The test answers each scan update with an empty RpcResponse, so the service's RPC call
        // completes.
        await bus.SubscribeRpc<UpdateScanEvent, RpcResponse>(DiscoveryEvents.GetOptions(DiscoveryEvents.UpdateScan),
            (m, _) => { Updates.Enqueue(m); return Task.FromResult(new RpcResponse()); });
        // OnStarted comes last, so the test's queues are already bound when the service begins
        // sending.
        await provider.GetRequiredService<IDiscoveryService>().OnStarted();
        return (provider, bus);
    }

    /// <summary>
    /// The id is "t-" plus 8 hex digits, e.g. "t-3f9a0c12", with related ids "stt-3f9a0c12",
    /// "act-3f9a0c12" and "wft-3f9a0c12". The keys below must match the ones the service reads.
    /// With flow left at default, the snapshot carries that enum's zero value.
    /// </summary>
    private static async Task<string> Seed(IServiceProvider services, ScanProcessFlowDto flow = default)
    {
        var id = "t-" + Guid.NewGuid().ToString("N")[..8];
        var cache = services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        var options = new CacheOptions();
        await cache.Set($"Scan-Content-{id}", new ScanDto { Id = id, Name = "t", StorageId = "st" + id, WorkflowId = "wf" + id, ExecutionId = "e", TenantId = "t1", ScanConfigDto = new ScanConfigDto() }, options);
        await cache.Set($"Storage-st{id}", new NewStorage { Id = "st" + id, Name = "s", AccountId = "ac" + id }, options);
        await cache.Set($"Account-ac{id}", new AccountDto { Id = "ac" + id }, options);
        await cache.Set($"Workflow-wf{id}", new { Id = "wf" + id, Name = "w", Remediations = Array.Empty<object>() }, options);
        // The snapshot list's key adds "scan-" before the id. Its ScanProcessFlow is the only
        // seeded value a test varies.
        await cache.Set($"ScanWorkflowSnapshots-scan-{id}", new[] { new { Id = "sn", ScanId = id, Workflow = new { Id = "wf" + id, ScanProcessFlow = flow, Remediations = Array.Empty<object>() } } }, options);

        return id;
    }

    [Fact]
    public async Task Start_discovery_event_reaches_the_protocol_workers_queue()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);

        // The source is registered before publishing, so the Smb listener finds the key whenever
        // the request arrives.
        var received = Requested.GetOrAdd(id, _ => new());

        // The Smb protocol type is what routes the resulting request to request_discovery_Smb,
        // where the test listens.
        await bus.Publish(new StartDiscoveryEvent { ScanId = id, TenantId = "t1", MessagePriority = MessagePriority.High,
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.Smb } }, DiscoveryEvents.GetOptions(DiscoveryEvents.StartDiscovery));

        var request = await received.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.IsType<StorageDiscoveryInformation>(request.DiscoveryInformation);
    }

    [Fact]
    public async Task Failed_folder_request_records_the_scans_discovery_status()
    {
        var (services, _) = await Start();
        // The algorithm is called directly, not through the bus. It gets an unseeded scan with
        // just the fields its cache key needs, and null for the third argument.
        var scan = new ScanDto { Id = "t-" + Guid.NewGuid().ToString("N")[..8], ExecutionId = "e", StorageId = "s" };
        var algorithm = services.CreateScope().ServiceProvider.GetRequiredService<IStorageDiscoveryAlgorithm>();

        await algorithm.ProcessDiscoveryRequestFinishedInformation(new DiscoveryRequestFinishedInformation
        {
            DiscoveryRequestFinishedState = DiscoveryRequestFinishedState.Failed, CurrentFolderDetails = "", SubFolders = [], Errors = []
        }, scan, null!, CancellationToken.None);

        // Reading into a nullable type makes a missing field come back as null and fail the
        // assertion, rather than reading as the enum's zero value.
        var status = await services.GetRequiredService<ICacheServiceFactory>().CreateHashService()
            .HashGet<DiscoveryRequestFinishedState?>(scan.GetDiscoveryScanPattern(), scan.GetDiscoveryScanPattern() + "-MDSS-Cache-Discovery-Status");
        Assert.Equal(DiscoveryRequestFinishedState.Failed, status);
    }

    [Fact]
    public async Task Discovered_new_object_gets_its_file_row_and_identity_and_goes_to_the_scans_priority_queue()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);
        // The object id is also passed as the last ObjectInformation argument and seeds the hash
        // "h" plus id.
        var objectId = Guid.NewGuid().ToString();
        var ready = Ready.GetOrAdd(objectId, _ => new());

        await bus.Publish(new ObjectDiscoveryFinishedEvent
        {
            ScanId = id, TenantId = "t1", MessagePriority = MessagePriority.High, ObjectDiscoveryType = ObjectDiscoveryType.Discovery,
            ObjectInformation = new ObjectInformation(id, "a.txt", "/a.txt", "h" + objectId, 3, "{}", DateTime.UtcNow, DateTime.UtcNow, objectId),
            DownloadObjectInformation = new RestDownloadObjectInformation(new Uri("http://127.0.0.1/a.txt"), 3)
        }, DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent)));

        // The ready copy keeps the REST download information it was discovered with.
        Assert.IsType<RestDownloadObjectInformation>((await ready.Task.WaitAsync(TimeSpan.FromSeconds(60))).DownloadObjectInformation);
        var scope = services.CreateScope().ServiceProvider;
        // The file row is stored under the discovered object id.
        var file = await scope.GetRequiredService<IFileRepository>().GetById(objectId);
        // The identity is found as 021 and the remediation workers look it up: by hash and the scan's processing type.
        var scan = await services.GetRequiredService<ICacheServiceFactory>().CreateHashService().Get<ScanDto>($"Scan-Content-{id}");
        Assert.NotNull(await scope.GetRequiredService<IObjectIdentityRepository>().GetByObjectIdentityHash(file!.ObjectIdentityHash, scan!.GetProcessingType()));
    }

    /// <summary>
    /// The hash defaults to "h" plus the object id, so objects only share a hash when one is passed
    /// in.
    /// </summary>
    private static Task Discover(EventBus bus, string scanId, string objectId, string? hash = null, ObjectDiscoveryType type = ObjectDiscoveryType.Discovery) => bus.Publish(new ObjectDiscoveryFinishedEvent
    {
        ScanId = scanId, TenantId = "t1", MessagePriority = MessagePriority.High, ObjectDiscoveryType = type,
        ObjectInformation = new ObjectInformation(scanId, "a.txt", "/a.txt", hash ?? "h" + objectId, 3, "{}", DateTime.UtcNow, DateTime.UtcNow, objectId),
        DownloadObjectInformation = new DownloadObjectInformation { Protocol = DownloadProtocol.Sdk, Length = 3 }
    }, DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent)));

    /// <summary>The same file (path and hash) discovered in two scans (an instant and a real-time one, say); the other scan's row is the newer.</summary>
    private static async Task<(string ScanId, string Id, string OtherId, string Hash)> SameFileInTwoScans(IServiceProvider services, EventBus bus)
    {
        var hash = "h" + Guid.NewGuid();
        // Both ids are sorted, so ids[0] also orders before ids[1] as a string. ids[0] goes to
        // scans[0] and is discovered first.
        string[] scans = [await Seed(services), await Seed(services)], ids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() }.Order().ToArray();
        for (var i = 0; i < 2; i++)
        {
            var ready = Ready.GetOrAdd(ids[i], _ => new());
            await Discover(bus, scans[i], ids[i], hash);
            // Each discovery is awaited before the next, so the second scan's row is written
            // later.
            await ready.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The completed source is removed, so a later GetOrAdd for the same id gets a fresh
            // one and does not return at once.
            Ready.TryRemove(ids[i], out _);
        }
        return (scans[0], ids[0], ids[1], hash);
    }

    [Fact]
    public async Task Reprocessed_file_gone_from_the_storage_is_stored_failed_in_its_own_scan()
    {
        var (services, bus) = await Start();
        var (scanId, id, otherId, hash) = await SameFileInTwoScans(services, bus);

        // The failure matches both rows by path and hash. It names only scans[0], whose row alone
        // must change.
        await bus.Publish(new ObjectDiscoveryFailedEvent(scanId, new ObjectDiscoveryFailedInformation("/a.txt", hash), ObjectDiscoveryFailedType.Rediscovery, "gone") { TenantId = "t1" },
            DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent)));

        async Task<ProcessingState> State(string fileId) => (await services.CreateScope().ServiceProvider.GetRequiredService<IFileRepository>().GetById(fileId)).ProcessingState;
        // This polls at most 300 times 100 ms, about 30 s, until the row turns Failed.
        for (var i = 0; i < 300 && await State(id) != ProcessingState.Failed; i++) await Task.Delay(100);
        // Pending on the other row shows the failure stayed inside its own scan.
        Assert.Equal((ProcessingState.Failed, ProcessingState.Pending), (await State(id), await State(otherId)));
    }

    [Fact]
    public async Task Rediscovered_file_is_rescanned_under_its_own_scans_row()
    {
        var (services, bus) = await Start();
        var (scanId, id, _, hash) = await SameFileInTwoScans(services, bus);
        // This is a fresh source, because SameFileInTwoScans removed the finished one.
        var ready = Ready.GetOrAdd(id, _ => new());

        await Discover(bus, scanId, id, hash, ObjectDiscoveryType.Rediscovery);

        await ready.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    [Fact]
    public async Task Object_of_a_discovery_only_workflow_is_not_queued_for_scanning()
    {
        var (services, bus) = await Start();
        var id = await Seed(services, ScanProcessFlowDto.DiscoveryOnly);
        var objectId = Guid.NewGuid().ToString();
        var notScanned = new TaskCompletionSource<ObjectNotScannedEvent>();
        // The events are filtered by object id, because other tests' objects can arrive on the
        // same queue.
        await bus.Subscribe<ObjectNotScannedEvent>(DiscoveryEvents.GetOptions(nameof(ObjectNotScannedEvent)),
            (m, _) => { if (m.ObjectId == objectId) notScanned.TrySetResult(m); return Task.CompletedTask; });

        await Discover(bus, id, objectId);

        await notScanned.Task.WaitAsync(TimeSpan.FromSeconds(60));
        // Ready is checked only after the not-scanned event has arrived.
        Assert.False(Ready.ContainsKey(objectId));
    }

    [Fact]
    public async Task Failed_discovery_completion_ends_in_a_failed_scan_completed_event()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);
        var completed = new TaskCompletionSource<ScanCompletedEvent>();
        // Completions are filtered by scan id, since other tests can complete scans on the same
        // queue.
        await bus.Subscribe<ScanCompletedEvent>(DiscoveryEvents.GetDirectEventBusOptions("scan_completed_queue", "scan", "scan_completed"),
            (m, _) => { if (m.ScanId == id) completed.TrySetResult(m); return Task.CompletedTask; });

        // The finished state goes as an int, and the options come from Events, not
        // DiscoveryEvents.
        await bus.Publish(new DiscoveryCompletedEvent { ScanId = id, StorageId = "st" + id, TenantId = "t1",
            DiscoveryFinishedState = (int)DiscoveryRequestFinishedState.Failed }, Events.GetOptions(nameof(DiscoveryCompletedEvent)));

        Assert.Equal(ScanningState.Failed, (await completed.Task.WaitAsync(TimeSpan.FromSeconds(60))).ScanningState);
    }

    [Fact]
    public async Task Finished_discovery_marks_the_scans_discovery_completed()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);

        await bus.Publish(new DiscoveryCompletedEvent { ScanId = id, StorageId = "st" + id, TenantId = "t1",
            DiscoveryFinishedState = (int)DiscoveryRequestFinishedState.DiscoveryFinished }, Events.GetOptions(nameof(DiscoveryCompletedEvent)));

        // This polls up to 30 s. Assert.Single then requires exactly one update for the scan.
        for (var i = 0; i < 300 && !Updates.Any(u => u.Scan.ScanId == id); i++) await Task.Delay(100);
        Assert.Equal(DiscoveryState.Completed, Assert.Single(Updates, u => u.Scan.ScanId == id).Scan.DiscoveryState);
    }

    [Fact]
    public async Task Telemetry_config_is_asked_of_the_job_dispatcher_on_the_exchange_it_declares()
    {
        var (services, bus) = await Start();
        // The job dispatcher's (012) declaration of its exchange: not durable.
        await bus.SubscribeRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
            new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null)),
            (_, _) => Task.FromResult(new GetTelemetryConfigRpcResponse { Result = RpcResponse.ResultType.Success }));

        var response = await services.GetRequiredService<IGetTelemetryEventBusService>().PublishGetTelemetryConfigRpcEvent().WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(RpcResponse.ResultType.Success, response!.Result);
    }

    [Fact]
    public async Task On_demand_discovery_of_a_known_file_asks_the_protocol_worker_for_it()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);
        var objectId = Guid.NewGuid().ToString();
        var ready = Ready.GetOrAdd(objectId, _ => new());
        // The object is discovered first so that a file row exists for the on-demand request to
        // refer to.
        await Discover(bus, id, objectId);
        await ready.Task.WaitAsync(TimeSpan.FromSeconds(60));
        // This is keyed by scan id and registered after the first discovery, so only requests from
        // here on complete it.
        var received = Requested.GetOrAdd(id, _ => new());

        await bus.Publish(new OnDemandDiscoveryEvent { ScanId = id, WorkflowId = "wf" + id, FileIds = [objectId], TenantId = "t1", UserInfo = new UserInfo { UserId = "u", UserName = "u" },
            DiscoveryInformation = new ObjectDatabaseDiscoveryInformation { StorageProtocolType = StorageProtocolType.Smb, DiscoveryMode = DiscoveryMode.Database } },
            DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.OnDemandDiscovery)));

        // The request reaching the worker carries object information, though the event was sent
        // with database discovery information.
        Assert.IsType<ObjectDiscoveryInformation>((await received.Task.WaitAsync(TimeSpan.FromSeconds(60))).DiscoveryInformation);
    }

    [Fact]
    public async Task Webhook_object_whose_discovery_cannot_be_started_fails_the_scan_it_set_running()
    {
        var (services, _) = await Start();
        var id = await Seed(services);
        // The handler is built by hand with LoggingDown as its scope factory, so every process log
        // call it makes fails.
        var handler = new WebHookDiscoveryObjectHandler(new LoggingDown(services), services.GetRequiredService<jalridex.mdss.discovery.service.IEventBusService>(),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<WebHookDiscoveryObjectHandler>.Instance);

        await handler.Handle(new WebHookDiscoveryObjectEvent { ScanId = id, TenantId = "t1", MessagePriority = MessagePriority.High,
            DiscoveryInformation = new ObjectDiscoveryInformation { ObjectMetadata = "{}", StorageProtocolType = StorageProtocolType.Smb, DiscoveryMode = DiscoveryMode.WebHookObject } });

        // Only the last update for the scan is checked, and both of its states must be Failed.
        Assert.Equal((DiscoveryState.Failed, ScanningState.Failed), (Updates.Last(u => u.Scan.ScanId == id).Scan.DiscoveryState, Updates.Last(u => u.Scan.ScanId == id).Scan.ScanningState));
    }

    /// <summary>The program's scopes while the audit log can't be written: every process log call fails.</summary>
    private sealed class LoggingDown(IServiceProvider services) : IServiceScopeFactory, IServiceScope, IServiceProvider
    {
        /// <summary>
        /// One real scope is created with the object. Every CreateScope returns this same object,
        /// so disposing any of them disposes that scope.
        /// </summary>
        private readonly IServiceScope _scope = services.CreateScope();
        public IServiceScope CreateScope() => this;
        public IServiceProvider ServiceProvider => this;
        /// <summary>
        /// Each resolve of IProcessLogService gets a new failing proxy. Every other type comes from
        /// the real scope.
        /// </summary>
        public object? GetService(Type type) => type == typeof(jalridex.mdcs.logging.client.IProcessLogService)
            ? DispatchProxy.Create<jalridex.mdcs.logging.client.IProcessLogService, Failing>() : _scope.ServiceProvider.GetService(type);
        public void Dispose() => _scope.Dispose();
    }

    public class Failing : DispatchProxy
    {
        /// <summary>
        /// Any call returns a Task already faulted with InvalidOperationException, so awaiting it
        /// throws.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => Task.FromException(new InvalidOperationException("audit log unreachable"));
    }

    [Fact]
    public async Task Download_information_request_is_answered_by_the_storages_protocol_worker()
    {
        var (services, bus) = await Start();
        var id = await Seed(services);
        // The cached storage is overwritten with the Smb protocol type, so the service routes the
        // request to request_object_download_Smb.
        await services.GetRequiredService<ICacheServiceFactory>().CreateHashService().Set($"Storage-st{id}",
            new NewStorage { Id = "st" + id, Name = "s", AccountId = "ac" + id, StorageType = new NewStorageType { ProtocolType = jalridex.mdss.core.infrastructure.StorageProtocolType.Smb } }, new CacheOptions());
        await bus.SubscribeRpc<GenerateDownloadObjectInformationRpcEvent, GenerateObjectDownloadInformationRpcResponse>(
            DiscoveryEvents.GetDirectEventBusOptions("request_object_download_Smb_queue", "discovery_storage_discovery", "request_object_download_Smb"),
            (m, _) => Task.FromResult(new GenerateObjectDownloadInformationRpcResponse { DownloadObjectInformation = new DownloadObjectInformation { Protocol = DownloadProtocol.Sdk, Length = m.ObjectSize } }));

        var response = await bus.PublishRpc<RequestObjectDownloadInformationRpcEvent, ObjectDownloadInformationRpcResponse>(
            new RequestObjectDownloadInformationRpcEvent { StorageId = "st" + id, ObjectPath = "/a.txt", ObjectStorageMetadata = "{}", ObjectSize = 7, TenantId = "t1" },
            DiscoveryEvents.GetOptions(DiscoveryEvents.GenerateDownloadObjectInformation));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        // A length of 7 shows the size passed through both hops unchanged.
        Assert.Equal(7, response.DownloadObjectInformation!.Length);
    }

    [Theory]
    [InlineData("Z", FileTypeCategoryDto.MailMessage)]
    [InlineData("D_ENC", FileTypeCategoryDto.EncryptedDocument)]
    [InlineData("z", FileTypeCategoryDto.Other)]
    public void Engine_file_type_groups_map_to_categories(string group, FileTypeCategoryDto expected) =>
        Assert.Equal(expected, ObjectConverter.ConvertToFileTypeCategoryEnum(group));
}
