using System.Net;
using System.Net.Sockets;
using System.Reflection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.grpc.client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.smb.service.Tests;

/// <summary>
/// The worker's jobs through its own registrations (Program), against the samba share "mdss" of
/// .ci/servers.sh through the SMB agent stand-in; only the bus is replaced.
/// </summary>
public sealed class SmbDiscoveryWorkerTests : IAsyncLifetime
{
    private static readonly string Agent = StartAgent();
    private readonly string _folder = "worker-tests-" + Guid.NewGuid().ToString("N");
    private readonly RecordingEventBus _bus = new();
    private string _shareFolder = null!;
    private object _discoveryService = null!;
    private ServiceProvider _provider = null!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, ".ci")))
            root = Path.GetDirectoryName(root)!;
        _shareFolder = Path.Combine(root, ".local", "smb", "share", _folder);
        Directory.CreateDirectory(Path.Combine(_shareFolder, "sub"));
        await File.WriteAllTextAsync(Path.Combine(_shareFolder, "a.txt"), "content of a.txt");
        await File.WriteAllTextAsync(Path.Combine(_shareFolder, "b.txt"), "content of b.txt");

        Environment.SetEnvironmentVariable("GRPC_SMB_DOWNLOADER_URL", Agent);
        var services = new ServiceCollection();
        var program = typeof(SmbStorageMessage).Assembly.GetType("jalridex.mdss.discovery.smb.service.Program")!;
        foreach (var name in new[] { "ConfigureCache", "ConfigureServices", "ConfigureRetryPolicies", "ConfigureFactories", "ConfigureLogging" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        services.AddSingleton<IEventBusService>(_bus).AddSingleton<IEventBusServiceWithPresignedUrlSupport>(_bus);
        _provider = services.BuildServiceProvider();
        var discoveryService = _provider.GetRequiredService<IDiscoveryService>();
        await discoveryService.OnStarted();
        _discoveryService = discoveryService;
    }

    public Task DisposeAsync()
    {
        Directory.Delete(_shareFolder, true);
        return Task.CompletedTask;
    }

    [Fact]
    public async Task FolderDiscoveryPublishesEachFileThenTheFinishedRequestAndTheSubfolder()
    {
        await _bus.RequestDiscovery(Request(new DirectoryDiscoveryInformation(_folder, "exec1", StorageProtocolType.Smb)), default);

        Assert.Equal([$"{_folder}/a.txt", $"{_folder}/b.txt"],
            _bus.Published.OfType<ObjectDiscoveryFinishedEvent>().Select(e => e.ObjectInformation.Path).Order());
        Assert.All(_bus.Published.OfType<ObjectDiscoveryFinishedEvent>(), e => Assert.True(e.DownloadObjectInformation.Length == e.ObjectInformation.Size && e.ObjectInformation.Size > 0));
        var finished = Assert.Single(_bus.Published.OfType<DiscoveryRequestFinishedEvent>());
        Assert.Equal(DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted, finished.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState);
        var subfolder = (DirectoryDiscoveryInformation)Assert.Single(_bus.Published.OfType<StartDiscoveryEvent>()).DiscoveryInformation;
        Assert.Equal(($"{_folder}/sub", StorageProtocolType.Smb), (subfolder.DirectoryDetails, subfolder.StorageProtocolType));
    }

    [Fact]
    public async Task RediscoveryOfARemovedFileReportsNothingFound()
    {
        var objectMetadata = JsonConvert.SerializeObject(new ObjectInformation("scan1", "gone.txt", $"{_folder}/gone.txt", "h", 1, "{}", DateTime.UtcNow, DateTime.UtcNow));
        await _bus.RequestDiscovery(Request(new ObjectDiscoveryInformation { ObjectMetadata = objectMetadata, StorageProtocolType = StorageProtocolType.Smb }), default);

        Assert.Empty(_bus.Published.OfType<ObjectDiscoveryFinishedEvent>());
        Assert.Single(_bus.Published.OfType<DiscoveryRequestFinishedEvent>());
    }

    [Fact]
    public async Task ConnectionTestPassesWithTheAccountCredentialsAndFailsWithWrongOnes()
    {
        var good = await _bus.TestConnection(TestRequest(Account("mdss")), default);
        var wrong = await _bus.TestConnection(TestRequest(Account("wrong")), default);

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, good.Result);
        Assert.Equal((StorageValidationRpcResponse.ResultType.FailedToTestStorage, "REST_API_MSG_TEST_STORAGE_FAILED"), (wrong.Result, wrong.ResponseKey));
    }

    [Fact]
    public async Task DownloadInformationLetsTheDownloaderFetchTheFile()
    {
        var response = await _bus.Download(new GenerateDownloadObjectInformationRpcEvent
        {
            TenantId = null, ObjectPath = $"{_folder}/a.txt", StorageMessage = Storage, AccountMetadata = Account("mdss"),
            ObjectStorageMetadata = "{}", ProtocolType = StorageProtocolType.Smb, ObjectSize = 16
        }, default);

        var download = Assert.IsType<GrpcDownloadObjectInformation>(response.DownloadObjectInformation);
        await using var client = new GrpcDownloaderFactory().CreateDownloadClient(JsonConvert.DeserializeObject<GrpcCredentialsMessage>(download.CredentialsMessage)!,
            JsonConvert.DeserializeObject<GrpcSourceMessage>(download.SourceMessage)!, GrpcClientType.Smb);
        var content = await new GrpcStreamHttpContent(client.DownloadObjectAsGrpcStream(download.ObjectPath, download.Length), download.Length).ReadAsStringAsync();
        Assert.Equal("content of a.txt", content);
    }

    [Fact]
    public async Task ScanStoppedCancelsTheRunningDiscoveriesOfThatScan()
    {
        var cancellation = (ICancellationEventHandler)_discoveryService.GetType()
            .GetField("_cancellationEventHandler", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(_discoveryService)!;
        var running = cancellation.RegisterCancellationToken(Guid.NewGuid(), "scan1", CancellationToken.None);

        await _bus.ScanStopped(new ScanStoppedEvent { TenantId = null, ScanId = "scan1" }, default);

        Assert.True(running.IsCancellationRequested);
    }

    [Fact]
    public async Task StoragesServiceCreateStorageIsAcceptedOnlyWhenTheConnectionTestPasses()
    {
        var rpc = ActivatorUtilities.CreateInstance<StorageRequestsHandler>(_provider, ActivatorUtilities.CreateInstance<EventBusService>(_provider, new EventBusFactory()));

        var accepted = await rpc.CreateStorage(CreateRequest("mdss"), default);
        var refused = await rpc.CreateStorage(CreateRequest("wrong"), default);

        Assert.Equal((RpcResponse.ResultType.Success, "smb-storage"), (accepted.Result, accepted.StorageMessage!.Name));
        Assert.Equal(RpcResponse.ResultType.Error, refused.Result);
    }

    [Fact]
    public async Task StoragesServicePartitionIsValidOnlyOutsideTheExistingPartitions()
    {
        var rpc = ActivatorUtilities.CreateInstance<StorageRequestsHandler>(_provider, ActivatorUtilities.CreateInstance<EventBusService>(_provider, new EventBusFactory()));
        async Task<bool> IsValid(string? partition, params string?[] existing) => (await rpc.ValidateStoragePartition(new Storages.ValidateStoragePartitionEvent
        {
            TenantId = null, StorageId = "st2", StoragePartition = partition, ExistingStoragePartitions = existing, ProtocolType = Storages.ProtocolType.Smb
        }, default)).IsValid;

        Assert.True(await IsValid("docs/a", "docs/ab", "other"));
        Assert.False(await IsValid("docs/a/", "docs"));
        Assert.False(await IsValid("docs", "/docs/a"));
        Assert.False(await IsValid(null, "docs"));
    }

    [Fact]
    public async Task StoragesServiceStorageValidationAnswersWithTheStorageOrRefusesASecondOneOnTheSameShare()
    {
        var bus = ActivatorUtilities.CreateInstance<EventBusService>(_provider, new EventBusFactory());
        var rpc = ActivatorUtilities.CreateInstance<StorageRequestsHandler>(_provider, bus);
        var finished = new System.Collections.Concurrent.ConcurrentDictionary<string, Storages.ValidateStorageFinishedEvent>();
        await bus.SubscribeMessage<Storages.ValidateStorageFinishedEvent>(Storages.StoragesEvents.GetOptions(Storages.StoragesEvents.ValidateStorageFinished),
            (e, _) => { finished[e.GroupId] = e; return Task.CompletedTask; });
        Storages.ValidateStorageEvent Request(string group, params Storages.StorageMessage[] existing) => new()
        {
            TenantId = null, GroupId = group, AccountId = "acc2", ProtocolType = Storages.ProtocolType.Smb, SameVendorTypeStorages = existing,
            StorageInformation = new Storages.StorageInformation
            {
                Name = "smb-storage", Source = """{"SharePath":"mdss"}""", StorageFunctionality = "Scan", VendorType = default, ProtocolType = Storages.ProtocolType.Smb,
                StorageStatus = new Storages.StorageStatus { StatusType = 0 }
            }
        };
        var (fresh, taken) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));

        await rpc.ValidateStorage(Request(fresh), default);
        await rpc.ValidateStorage(Request(taken, new Storages.StorageMessage
        {
            Id = "st1", Name = "old", Source = """{ "SharePath": "mdss" }""", StorageFunctionality = "Scan", StorageType = new Storages.StorageType("Smb", 0, 0, 0),
            StorageStatus = new Storages.StorageStatus { StatusType = 0 }, AccountId = "acc1", GroupId = "g1"
        }), default);
        for (var i = 0; i < 100 && finished.Count < 2; i++) await Task.Delay(100);

        Assert.Equal((AsyncResponse.ResultType.Success, "smb-storage", string.Empty), (finished[fresh].Response.Result, finished[fresh].StorageMessage!.Name, finished[fresh].StorageMessage!.Id));
        Assert.Equal((AsyncResponse.ResultType.Error, null), (finished[taken].Response.Result, finished[taken].StorageMessage));
    }

    private static Storages.CreateStorageEvent CreateRequest(string secret) => new()
    {
        TenantId = null, ProtocolType = Storages.ProtocolType.Smb, SameAccountStorages = [],
        AccountMessage = new Storages.AccountMessage { Credentials = JsonConvert.SerializeObject(new { Host = "127.0.0.1", Port = "445", User = "root", Secret = secret }) },
        StorageInformation = new Storages.CreateStorageInformation
        {
            Name = "smb-storage", Source = """{"SharePath":"mdss"}""", StorageFunctionality = "Scan", VendorType = default, ProtocolType = Storages.ProtocolType.Smb,
            GroupId = "g1", AccountId = "acc2", StorageStatus = new Storages.StorageStatus { StatusType = 0 }
        }
    };

    private const string Storage = """{"Id":"st2","Name":"smb-storage","AccountId":"acc2","Source":"{\"SharePath\":\"mdss\"}","StorageType":{"Name":"Smb","ProtocolType":0,"VendorType":0}}""";

    private static string Account(string secret) => JsonConvert.SerializeObject(new
    {
        Id = "acc2", Name = "smb", ProtocolType = 0,
        Credentials = JsonConvert.SerializeObject(new { Host = "127.0.0.1", Port = "445", User = "root", Secret = secret })
    });

    private static RequestDiscoveryEvent Request(DiscoveryInformation discoveryInformation) => new()
    {
        TenantId = null, ScanMetadata = """{"Id":"scan1","ExecutionId":"exec1","ScanType":1,"ScanConfig":{}}""", StorageMetadata = Storage,
        AccountMetadata = Account("mdss"), WorkflowMetadata = """{"Id":"wf1","Filters":{}}""", DiscoveryInformation = discoveryInformation
    };

    private static RequestTestStorageConnectionRpcEvent TestRequest(string account) => new()
    {
        TenantId = null, TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.Smb),
        StorageMetadata = Storage, AccountMetadata = account
    };

    /// <summary>The agent stand-in's own entry point, once per test run, on a free loopback port.</summary>
    private static string StartAgent()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var entryPoint = Assembly.Load("SmbAgent").EntryPoint!;
        _ = Task.Run(() => entryPoint.Invoke(null, [new[] { port.ToString() }]));
        var address = $"http://127.0.0.1:{port}";
        for (var attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", port);
                return address;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        return address;
    }
}
