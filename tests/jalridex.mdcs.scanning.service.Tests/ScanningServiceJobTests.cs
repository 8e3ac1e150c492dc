using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.optel;
using jalridex.mdss.oracle;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;
using Xunit;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdcs.scanning.service.Tests;

/// <summary>
/// Runs the jobs through the program's own registrations against the local PostgreSQL, RabbitMQ (its own virtual host
/// v021, made by .ci/servers.sh) and Redis, with the scanning engine stand-in (stubs/ScanEngine) in-process and the
/// objects served over HTTP by a small listener.
/// </summary>
public class ScanningServiceJobTests
{
    private const string ApiKey = "test-key";
    private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
    private static readonly string EngineUrl = $"http://127.0.0.1:{FreePort()}/";
    private static readonly string FilesUrl = $"http://127.0.0.1:{FreePort()}/";
    private static readonly UserInfo User = new() { UserId = "u", UserName = "u" };
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<ObjectScannedEvent>> Scanned = new();
    private static readonly Lazy<Task<(ServiceProvider Services, EventBus Bus, string PoolId)>> Shared = new(Create);

    private static readonly byte[] Archive = Zip(("eicar.txt", Eicar), ("clean.txt", "just text"));

    private static byte[] Zip(params (string Name, string Content)[] members)
    {
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
            foreach (var (name, content) in members)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(content);
            }

        return zip.ToArray();
    }

    private static async Task<(ServiceProvider, EventBus, string)> Create()
    {
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v021");
        // Archive results are stored, the scan waits for them, and one file a pass hands the rest on.
        Environment.SetEnvironmentVariable("STORE_ARCHIVE_SCAN_RESULTS", "true");
        Environment.SetEnvironmentVariable("SCAN_WAITS_FOR_ARCHIVE_COMPLETION", "true");
        Environment.SetEnvironmentVariable("ARCHIVE_HANDOFF_MAX_NODES", "1");
        _ = Task.Run(() => ScanEngine.Program.Main([new Uri(EngineUrl).Port.ToString()]));
        var files = WebApplication.CreateSlimBuilder();
        files.WebHost.UseUrls(FilesUrl);
        var app = files.Build();
        app.MapGet("/eicar.txt", () => Eicar);
        app.MapGet("/archive.zip", () => Results.Bytes(Archive));
        app.MapGet("/slow.txt", async (HttpContext c) => { await Task.Delay(TimeSpan.FromMinutes(2), c.RequestAborted); return "late"; });
        await app.StartAsync();

        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig("RABBITMQ_SCANNING_PREFETCH_COUNT"));
        await bus.InitializeQueues(ScanningFanoutQueues.GetSubscriberOptions(), ScanningFanoutQueues.GetPublisherOptions());
        var services = new ServiceCollection().AddLogging();
        // The registrations of Program.Main's ConfigureServices, then its Configure* methods.
        services.ConfigureCache(new HostingEnvironment { EnvironmentName = "Production" });
        services.AddSingleton<IEventBusFactory>(factory);
        services.AddSingleton<IEventBusService, EventBusService>();
        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
        services.AddTransient<IGetObjectStreamService, GetObjectStreamService>();
        services.AddSingleton(new ConcurrentDictionary<string, CancellationTokenSource>());
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<IScanningService, ScanningService>();
        services.AddSingleton<IScanInstanceService, ScanInstanceService>();
        services.AddSingleton<IScanPoolService, ScanPoolService>();
        services.AddSingleton<IEventHandler<ObjectReadyForScanEvent>, ObjectReadyForScanEventHandler>();
        services.AddTransient<IObjectIdentityService, ObjectIdentityService>();
        services.AddAwsClientDependencies();
        services.AddFtpClientDependencies();
        services.AddOracleSdkClientDependencies();
        var program = typeof(ScanningService).Assembly.GetType("jalridex.mdcs.scanning.service.Program")!;
        foreach (var name in new[] { "ConfigureMediatR", "ConfigureFactories", "ConfigureProviders", "ConfigureUtils", "ConfigureLoadBalancer",
                     "ConfigurePublishers", "ConfigurePipelines", "ConfigureLogServices", "ConfigureAudit" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        services.AddMdssHttpClient();
        services.AddMdssHttpUploadClient();
        services.AddMdssTelemetry();
        var provider = services.BuildServiceProvider();
        using (var scope = provider.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync();
            await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync();
            await scope.ServiceProvider.GetRequiredService<ScanningDbContext>().Database.EnsureSchemaAsync();
        }

        var scanned = EventBusOptions.ForFanoutSubscriber("test_object_scanned", "scanning_remediation_high", new FanoutSubscriberQueueOptions());
        await bus.InitializeSubscriberQueues([scanned]);
        await bus.Subscribe<ObjectScannedEvent>(scanned, (m, _) => { Scanned.GetOrAdd(m.ObjectId, _ => new()).TrySetResult(m); return Task.CompletedTask; });
        provider.GetRequiredService<IScanningService>().OnStarted(CancellationToken.None);
        await provider.GetRequiredService<ILoadBalancerService>().OnStarted(CancellationToken.None);
        await provider.GetRequiredService<IScanInstanceService>().OnStarted(CancellationToken.None);
        await provider.GetRequiredService<IScanPoolService>().OnStarted(CancellationToken.None);

        var pool = await AddPool(bus);
        Assert.True(pool.Result == RpcResponse.ResultType.Success, pool.ResponseKey + " " + pool.ResponseMessage);
        // An instance without an API key: the engine asks for none, and the code checks the engine's licence only with a key.
        var inst = await AddInstance(bus, pool.ScanPoolId, EngineUrl, string.Empty);
        Assert.True(inst.Result == RpcResponse.ResultType.Success, inst.ResponseKey + " " + inst.ResponseMessage);
        return (provider, bus, pool.ScanPoolId);
    }

    private static Task<AddScanPoolRpcResponse> AddPool(EventBus bus) => bus.PublishRpc<AddScanPoolEvent, AddScanPoolRpcResponse>(
        new AddScanPoolEvent { ScanPool = new AddScanPoolDto { Name = "pool-" + Guid.NewGuid().ToString("N")[..8], ScanPoolType = ScanInstanceTypeDto.MdCore }, TenantId = "", UserInfo = User },
        ScanningEvents.GetOptions(ScanningEvents.AddScanPool));

    private static Task<AddScanInstanceRpcResponse> AddInstance(EventBus bus, string poolId, string url, string apiKey) =>
        bus.PublishRpc<AddScanInstanceEvent, AddScanInstanceRpcResponse>(
            new AddScanInstanceEvent { ScanInstance = new AddScanInstanceDto { ScanPoolId = poolId, Url = url, ApiKey = apiKey, ScanInstanceType = ScanInstanceTypeDto.MdCore }, TenantId = "", UserInfo = User },
            ScanningEvents.GetOptions(ScanningEvents.AddScanInstance));

    /// <summary>
    /// A scan with its workflow and storage in the cache and a file row for the object served at <paramref name="name"/>;
    /// publishes the object's ready-for-scan event and returns the scan and file ids.
    /// </summary>
    private static async Task<(string ScanId, string FileId)> ScanObject(IServiceProvider services, EventBus bus, string poolId, string name, long size = 68)
    {
        var id = Guid.NewGuid().ToString("N");
        var cache = services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        var options = new CacheOptions();
        await cache.Set($"Scan-Content-s{id}", new ScanDto { Id = "s" + id, Name = "t", StorageId = "st" + id, WorkflowId = "wf" + id, ScanningState = ScanningState.Running, Priority = MessagePriority.High, TenantId = "" }, options);
        await cache.Set($"Storage-st{id}", new NewStorage { Id = "st" + id, Name = "s", AccountId = "ac" + id, StorageType = new NewStorageType { Name = "SMB", ProtocolType = StorageProtocolType.Smb } }, options);
        await cache.Set($"Workflow-wf{id}", new { Id = "wf" + id, Name = "w", Rules = new[] { "multiscan" }, Remediations = Array.Empty<object>() }, options);
        using (var scope = services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FilesDbContext>();
            var now = DateTime.UtcNow;
            var identityHash = ObjectIdentityHashingHelper.CreateHash(["st" + id, new DateTimeOffset(now.Ticks, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString(), "h" + id, "/" + name]);
            db.ObjectIdentity.Add(new ObjectIdentity
            {
                Id = "oi" + id, StorageId = "st" + id, LastModifiedTime = now, StorageObjectHash = "h" + id, Path = "/" + name, ProcessingType = ProcessingType.OnDemand,
                Type = ObjectIdentityType.Original, ObjectIdentityHash = identityHash, CreatedAt = now, LastUpdated = now, TenantId = ""
            });
            db.Files.Add(new File
            {
                Id = id, ScanId = "s" + id, StorageId = "st" + id, Name = name, Path = "/" + name, Hash = "h" + id, ObjectStorageMetadata = "{}", Size = size,
                LastModified = now, StorageLocation = "/", PathForDisplay = "/" + name, ProcessingState = ProcessingState.InProgress, Created = now, ObjectIdentityId = "oi" + id, ObjectIdentityHash = identityHash,
                ProgressUpload = 0, ProgressScan = 0, ScanCompletedTime = now,
                DiscoveryStarted = now, DiscoveryStartedDaySec = 0, CreatedAt = now, LastUpdated = now, TenantId = ""
            });
            await db.SaveChangesAsync();
        }

        await bus.Publish(new ObjectReadyForScanEvent
        {
            ObjectId = id, RetryCount = 0, ScanPoolId = poolId, IsUsingFailOverPool = false, ObjectType = ObjectType.File, TenantId = "",
            MessagePriority = MessagePriority.High, DownloadObjectInformation = new RestDownloadObjectInformation(new Uri(FilesUrl + name), size)
        }, ScanningEvents.GetObjectReadyForScanOptions(MessagePriority.High));
        return ("s" + id, id);
    }

    private static async Task<File> Row(IServiceProvider services, string id)
    {
        using var scope = services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Files.AsNoTracking().SingleAsync(f => f.Id == id);
    }

    [Fact]
    public async Task Ready_object_holding_the_test_virus_is_scanned_infected_and_its_rows_are_written()
    {
        var (services, bus, poolId) = await Shared.Value;

        var (_, fileId) = await ScanObject(services, bus, poolId, "eicar.txt");

        await Scanned.GetOrAdd(fileId, _ => new()).Task.WaitAsync(TimeSpan.FromSeconds(60));
        var file = await Row(services, fileId);
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FilesDbContext>();
        Assert.Equal(1, (await db.ScanResults.AsNoTracking().SingleAsync(r => r.Id == file.ScanResultId)).ScanAllResultI);
        Assert.True(await db.ObjectIdentityActions.AnyAsync(a => a.ObjectIdentityId == "oi" + fileId && a.ActionCategory == ObjectAction.Scanned));
    }

    /// <summary>Waits until the cached file's archive extraction is complete; returns the archive rows under its scan result.</summary>
    private static async Task<(FileDto Cached, List<ArchiveScanResult> Rows, bool Pending)> WaitForArchiveExtraction(IServiceProvider services, string scanId, string fileId)
    {
        using var scope = services.CreateScope();
        var files = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        FileDto? cached = null;
        for (var i = 0; i < 300 && (cached = await files.GetById(fileId, default))?.Progress.ArchiveExtraction != 100; i++) await Task.Delay(100);
        var scanResultId = (await Row(services, fileId)).ScanResultId;
        var rows = await scope.ServiceProvider.GetRequiredService<FilesDbContext>().ArchiveScanResults.AsNoTracking()
            .Where(a => a.ScanResultId == scanResultId).ToListAsync();
        var pending = await services.GetRequiredService<ICacheServiceFactory>().CreateHashService().HashCacheItemKeyExists("ArchivePending-" + scanId, fileId);
        return (cached!, rows, pending);
    }

    [Fact]
    public async Task Archive_gets_one_stored_result_per_member_and_its_extraction_completes()
    {
        var (services, bus, poolId) = await Shared.Value;

        var (scanId, fileId) = await ScanObject(services, bus, poolId, "archive.zip", Archive.Length);

        var (cached, rows, pending) = await WaitForArchiveExtraction(services, scanId, fileId);
        Assert.Equal(100, cached.Progress.ArchiveExtraction);
        Assert.Equal([("clean.txt", (short)0), ("eicar.txt", (short)1)],
            rows.Select(r => ((string)Newtonsoft.Json.Linq.JObject.Parse(r.CoreScanResult)["display_name"]!, r.ScanAllResultI)).Order());
        Assert.False(pending);
    }

    [Fact]
    public async Task Archive_results_the_engine_refuses_leave_no_rows_and_the_extraction_completes()
    {
        var (services, bus, poolId) = await Shared.Value;
        var (scanId, fileId) = await ScanObject(services, bus, poolId, "eicar.txt");
        await Scanned.GetOrAdd(fileId, _ => new()).Task.WaitAsync(TimeSpan.FromSeconds(60));
        using (var scope = services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>().WriteToCache(fileId, f => f.Progress.ArchiveExtraction = 75, default);
        await services.GetRequiredService<ICacheServiceFactory>().CreateHashService().HashSet("ArchivePending-" + scanId, fileId, "processing", new CacheOptions());

        await bus.Publish(new RetrieveArchiveResultsEvent
        {
            DataId = "unknown", ScanResultId = (await Row(services, fileId)).ScanResultId!, Url = EngineUrl, ApiKey = "", SessionCookie = "",
            TenantId = "", FileId = fileId, ScanId = scanId
        }, ScanningEvents.GetOptions("RetrieveArchiveResults"));

        var (cached, rows, pending) = await WaitForArchiveExtraction(services, scanId, fileId);
        Assert.Equal(100, cached.Progress.ArchiveExtraction);
        Assert.Empty(rows);
        Assert.False(pending);
    }

    [Fact]
    public async Task Cancel_file_event_stops_the_running_scan_of_that_object()
    {
        var (services, bus, poolId) = await Shared.Value;
        var running = services.GetRequiredService<ConcurrentDictionary<string, CancellationTokenSource>>();

        var (scanId, fileId) = await ScanObject(services, bus, poolId, "slow.txt");
        for (var i = 0; i < 300 && !running.ContainsKey($"{scanId}-{fileId}"); i++) await Task.Delay(100);
        await bus.Publish(new CancelFileEvent { FilesCancelInformation = [new FileCancelInformation { ScanId = scanId, FileId = fileId }], TenantId = "" },
            ScanEvents.GetCancelFileFanoutEventOptions("test_cancel_file"));

        for (var i = 0; i < 300 && (await Row(services, fileId)).ProcessingState != ProcessingState.Cancelled; i++) await Task.Delay(100);
        Assert.Equal(ProcessingState.Cancelled, (await Row(services, fileId)).ProcessingState);
    }

    [Fact]
    public async Task Scan_stopped_with_no_object_in_flight_still_triggers_its_report()
    {
        var (services, bus, _) = await Shared.Value;
        var scanId = "s" + Guid.NewGuid().ToString("N");
        await services.GetRequiredService<ICacheServiceFactory>().CreateHashService().Set($"Scan-Content-{scanId}",
            new ScanDto { Id = scanId, Name = "t", StorageId = "st" + scanId, WorkflowId = "wf" + scanId, ScanningState = ScanningState.Running, Priority = MessagePriority.High, TenantId = "" },
            new CacheOptions());
        var triggered = new TaskCompletionSource<TriggerStatisticsOrchestrationEvent>();
        var trigger = ScanningEvents.GetOptions(ScanningEvents.TriggerStatisticsOrchestration);
        await bus.InitializeSubscriberQueues([trigger]);
        await bus.Subscribe<TriggerStatisticsOrchestrationEvent>(trigger, (m, _) =>
        {
            if (m.ScanId == scanId) triggered.TrySetResult(m);
            return Task.CompletedTask;
        });

        await bus.Publish(new ScanStoppedEvent { ScanId = scanId, TenantId = "" }, ScanEvents.GetScanStoppedFanoutEventOptions("test_stop_scanning"));

        Assert.True((await triggered.Task.WaitAsync(TimeSpan.FromSeconds(30))).ShouldGenerateReport);
    }

    [Fact]
    public async Task Scan_pool_added_over_rpc_is_returned_with_its_instance()
    {
        var (_, bus, poolId) = await Shared.Value;

        var response = await bus.PublishRpc<GetSingleScanPoolEvent, GetSingleScanPoolRpcResponse>(
            new GetSingleScanPoolEvent { SingleScanPoolFilter = new SingleScanPoolFilter { ScanPoolId = poolId }, TenantId = "" },
            ScanningEvents.GetOptions(ScanningEvents.GetSingleScanPool));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal(EngineUrl, Assert.Single(response.ScanPool.ScanInstances).Url);
    }

    [Fact]
    public async Task Scan_instance_whose_engine_has_no_licence_or_is_unreachable_is_refused()
    {
        var (_, bus, _) = await Shared.Value;
        var pool = await AddPool(bus);

        var unlicensed = await AddInstance(bus, pool.ScanPoolId, EngineUrl, ApiKey);
        var unreachable = await AddInstance(bus, pool.ScanPoolId, $"http://127.0.0.1:{FreePort()}/", ApiKey);

        Assert.NotEqual(RpcResponse.ResultType.Success, unlicensed.Result);
        Assert.NotEqual(RpcResponse.ResultType.Success, unreachable.Result);
    }

    [Fact]
    public async Task Default_pool_import_whose_add_fails_keeps_the_old_default_and_its_instances()
    {
        var (services, bus, _) = await Shared.Value;
        async Task<T> Use<T>(Func<IServiceProvider, Task<T>> action)
        {
            using var scope = services.CreateScope();
            return await action(scope.ServiceProvider);
        }

        var oldDefault = (await Use(s => s.GetRequiredService<IScanPoolRepository>().GetDefault(ScanInstanceType.MdCore)))?.Id;
        var created = oldDefault == null;
        if (created)
        {
            oldDefault = Guid.NewGuid().ToString();
            var imported = await Import(bus, new ImportScanPoolDto { Id = oldDefault, Name = "default-" + oldDefault[..8], ScanPoolType = ScanInstanceTypeDto.MdCore, IsDefault = true });
            Assert.Equal(RpcResponse.ResultType.Success, imported.Result);
        }

        var instance = await AddInstance(bus, oldDefault!, EngineUrl, string.Empty);
        Assert.True(instance.Result == RpcResponse.ResultType.Success, instance.ResponseKey + " " + instance.ResponseMessage);
        var other = await AddPool(bus);
        try
        {
            // The imported default takes the ID of another stored pool, so it cannot be added.
            var response = await Import(bus, new ImportScanPoolDto { Id = other.ScanPoolId, Name = "imported-" + Guid.NewGuid().ToString("N")[..8], ScanPoolType = ScanInstanceTypeDto.MdCore, IsDefault = true });

            Assert.NotEqual(RpcResponse.ResultType.Success, response.Result);
            Assert.Equal(oldDefault, (await Use(s => s.GetRequiredService<IScanPoolRepository>().GetDefault(ScanInstanceType.MdCore)))?.Id);
            Assert.Equal(oldDefault, (await Use(s => s.GetRequiredService<IScanInstanceRepository>().GetById(instance.ScanInstanceId)))?.ScanPoolId);
        }
        finally
        {
            await Use(s => s.GetRequiredService<IScanInstanceRepository>().Delete(instance.ScanInstanceId));
            await Use(s => s.GetRequiredService<IScanPoolRepository>().Delete(other.ScanPoolId));
            if (created) await Use(s => s.GetRequiredService<IScanPoolRepository>().Delete(oldDefault!));
        }
    }

    private static Task<ImportScanPoolRpcResponse> Import(EventBus bus, ImportScanPoolDto scanPool) =>
        bus.PublishRpc<ImportScanPoolEvent, ImportScanPoolRpcResponse>(new ImportScanPoolEvent { ScanPool = scanPool, TenantId = "", UserInfo = User },
            ScanningEvents.GetOptions(ScanningEvents.ImportScanPool));

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
