using System.Reflection;
using Box.V2;
using Box.V2.Config;
using Box.V2.JWTAuth;
using Box.V2.Models;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.box.service.Tests;

/// <summary>
/// The worker's jobs through its own registrations (Program), over the Box SDK stand-in in a
/// temporary folder; only the bus is replaced.
/// </summary>
public sealed class BoxDiscoveryWorkerTests : IAsyncLifetime
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "box-worker-tests-" + Guid.NewGuid().ToString("N"));
    private readonly RecordingEventBus _bus = new();
    private string _folderId = null!, _subFolderId = null!;
    private BoxClient _client = null!;
    private ServiceProvider _provider = null!;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("BOX_STUB_ROOT", _root);
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "box-worker-tests");
        Directory.CreateDirectory(Path.Combine(_root, "ent1", "users"));
        await File.WriteAllTextAsync(Path.Combine(_root, "ent1", "users", "u1.json"),
            """{"id":"u1","type":"user","name":"Alice","login":"alice@example.com","status":"active"}""");
        var auth = new BoxJWTAuth(new BoxConfig("cid", "secret", "ent1", "key", "pw", "kid"));
        var client = auth.UserClient(auth.UserToken("u1"), "u1");
        var docs = await client.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "docs", Parent = new BoxRequestEntity { Id = "0" } });
        foreach (var name in new[] { "a.txt", "b.txt" })
            await client.FilesManager.UploadAsync(new BoxFileRequest { Name = name, Parent = new BoxRequestEntity { Id = docs.Id } }, new MemoryStream("content of "u8.ToArray().Concat(System.Text.Encoding.UTF8.GetBytes(name)).ToArray()));
        _subFolderId = (await client.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "sub", Parent = new BoxRequestEntity { Id = docs.Id } })).Id;
        _client = client;
        _folderId = docs.Id;

        var services = new ServiceCollection();
        var program = typeof(BoxStorageMessage).Assembly.GetType("jalridex.mdss.discovery.box.service.Program")!;
        foreach (var name in new[] { "ConfigureCache", "ConfigureServices", "ConfigureLogging", "ConfigureFactories", "ConfigureUtils", "ConfigureBoxRequests" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        services.AddSingleton<IEventBusService>(_bus).AddSingleton<IEventBusServiceWithPresignedUrlSupport>(_bus);
        _provider = services.BuildServiceProvider();
        await _provider.GetRequiredService<IDiscoveryService>().OnStarted();
    }

    public Task DisposeAsync()
    {
        Directory.Delete(_root, true);
        return Task.CompletedTask;
    }

    [Fact]
    public async Task FolderDiscoveryPublishesEachFileThenTheFinishedRequestAndTheSubfolder()
    {
        var details = JsonConvert.SerializeObject(new { UserId = "u1", FolderId = _folderId });
        await _bus.RequestDiscovery(Request(new DirectoryDiscoveryInformation(details, "exec1", StorageProtocolType.BoxSdk)), default);

        Assert.Equal(["docs/a.txt", "docs/b.txt"],
            _bus.Published.OfType<ObjectDiscoveryFinishedEvent>().Select(e => e.ObjectInformation.Path).Order());
        Assert.All(_bus.Published.OfType<ObjectDiscoveryFinishedEvent>(), e => Assert.Equal("content of a.txt".Length, e.DownloadObjectInformation.Length));
        var finished = Assert.Single(_bus.Published.OfType<DiscoveryRequestFinishedEvent>());
        Assert.Equal(DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted, finished.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState);
        var subfolder = (DirectoryDiscoveryInformation)Assert.Single(_bus.Published.OfType<StartDiscoveryEvent>()).DiscoveryInformation;
        Assert.Equal(StorageProtocolType.BoxSdk, subfolder.StorageProtocolType);
        Assert.Contains("\"UserId\":\"u1\"", subfolder.DirectoryDetails);
    }

    [Fact]
    public async Task FilesOfASubfolderArePublishedWithTheirPathRelativeToTheStorageFolder()
    {
        await _client.FilesManager.UploadAsync(new BoxFileRequest { Name = "c.txt", Parent = new BoxRequestEntity { Id = _subFolderId } }, new MemoryStream("c"u8.ToArray()));
        var details = JsonConvert.SerializeObject(new { UserId = "u1", FolderId = _subFolderId });

        await _bus.RequestDiscovery(Request(new DirectoryDiscoveryInformation(details, "exec1", StorageProtocolType.BoxSdk), Storage.Replace("FolderPath\\\":\\\"", "FolderPath\\\":\\\"docs")), default);

        Assert.Equal("sub/c.txt", Assert.Single(_bus.Published.OfType<ObjectDiscoveryFinishedEvent>()).ObjectInformation.Path);
    }

    [Fact]
    public async Task StorageDiscoveryHandsBackOneSubfolderPerUser()
    {
        await _bus.RequestDiscovery(Request(new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.BoxSdk }), default);

        var finished = Assert.Single(_bus.Published.OfType<DiscoveryRequestFinishedEvent>()).DiscoveryRequestFinishedInformation;
        Assert.Equal(DiscoveryRequestFinishedState.StorageDiscoveryCompleted, finished.DiscoveryRequestFinishedState);
        Assert.Contains("\"UserId\":\"u1\"", Assert.Single(finished.SubFolders));
    }

    [Fact]
    public async Task ConnectionTestPassesWithTheAccountCredentialsAndFailsWithWrongOnesOrAUserThatDoesNotExist()
    {
        var good = await _bus.TestConnection(TestRequest(Account("secret")), default);
        var wrong = await _bus.TestConnection(TestRequest(Account(string.Empty)), default);
        var noUser = await _bus.TestConnection(TestRequest(Account("secret"), JsonConvert.SerializeObject(new
        {
            Id = "st1", Name = "box-storage", AccountId = "acc1", Source = """{"UserId":"nobody"}""", StorageType = new { Name = "Box", ProtocolType = 2, VendorType = 0 }
        })), default);

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, good.Result);
        Assert.Equal((StorageValidationRpcResponse.ResultType.FailedToTestStorage, "REST_API_MSG_TEST_STORAGE_FAILED"), (wrong.Result, wrong.ResponseKey));
        Assert.Equal((StorageValidationRpcResponse.ResultType.FailedToTestStorage, "REST_API_MSG_TEST_STORAGE_FAILED"), (noUser.Result, noUser.ResponseKey));
    }

    [Fact]
    public async Task ConnectionTestFailsWhenTheConfiguredFolderIsNotFound()
    {
        string OnFolder(string folder) => JsonConvert.SerializeObject(new
        {
            Id = "st1", Name = "box-storage", AccountId = "acc1", Source = JsonConvert.SerializeObject(new { FolderPath = folder }), StorageType = new { Name = "Box", ProtocolType = 2, VendorType = 0 }
        });

        var found = await _bus.TestConnection(TestRequest(Account("secret"), OnFolder("docs")), default);
        var missing = await _bus.TestConnection(TestRequest(Account("secret"), OnFolder("missing")), default);

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, found.Result);
        Assert.Equal((StorageValidationRpcResponse.ResultType.FailedToTestStorage, "REST_API_MSG_TEST_STORAGE_FAILED"), (missing.Result, missing.ResponseKey));
    }

    [Fact]
    public async Task DownloadInformationCarriesATokenThatFetchesTheFile()
    {
        var details = JsonConvert.SerializeObject(new { UserId = "u1", FolderId = _folderId });
        await _bus.RequestDiscovery(Request(new DirectoryDiscoveryInformation(details, "exec1", StorageProtocolType.BoxSdk)), default);
        var file = _bus.Published.OfType<ObjectDiscoveryFinishedEvent>().Single(e => e.ObjectInformation.Name == "a.txt").ObjectInformation;

        var response = await _bus.Download(new GenerateDownloadObjectInformationRpcEvent
        {
            TenantId = null, ObjectPath = file.Path, StorageMessage = Storage, AccountMetadata = Account("secret"),
            ObjectStorageMetadata = file.ObjectStorageMetadata, ProtocolType = StorageProtocolType.BoxSdk, ObjectSize = file.Size
        }, default);

        var download = Assert.IsType<RestDownloadObjectInformation>(response.DownloadObjectInformation);
        Assert.Equal(file.Size, download.Length);
        using var request = new HttpRequestMessage(HttpMethod.Get, download.DownloadEndpoint);
        foreach (var (name, value) in download.Headers)
            request.Headers.Add(name, value);
        using var content = await new HttpClient().SendAsync(request);
        Assert.Equal("content of a.txt", await content.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ScanStoppedCancelsTheRunningDiscoveriesOfThatScan()
    {
        var cancellation = _provider.GetRequiredService<ICancellationEventHandler>();
        var running = cancellation.RegisterCancellationToken(Guid.NewGuid(), "scan1", CancellationToken.None);
        var other = cancellation.RegisterCancellationToken(Guid.NewGuid(), "scan2", CancellationToken.None);

        await _bus.ScanStopped(new ScanStoppedEvent { TenantId = null, ScanId = "scan1" }, default);

        Assert.True(running.IsCancellationRequested);
        Assert.False(other.IsCancellationRequested);
    }

    [Fact]
    public async Task StoragesServiceCreateStorageIsAcceptedOnlyWhenTheConnectionTestPasses()
    {
        var rpc = ActivatorUtilities.CreateInstance<StorageRequestsHandler>(_provider, ActivatorUtilities.CreateInstance<EventBusService>(_provider, new EventBusFactory()));

        var accepted = await rpc.CreateStorage(CreateRequest(Account("secret")), default);
        var refused = await rpc.CreateStorage(CreateRequest(Account(string.Empty)), default);

        Assert.Equal((RpcResponse.ResultType.Success, "box-storage"), (accepted.Result, accepted.StorageMessage!.Name));
        Assert.Equal(RpcResponse.ResultType.Error, refused.Result);
    }

    [Fact]
    public async Task StoragesServiceCredentialValidationGivesBackCredentialsTheEnterpriseAccepts()
    {
        var rpc = ActivatorUtilities.CreateInstance<StorageRequestsHandler>(_provider, ActivatorUtilities.CreateInstance<EventBusService>(_provider, new EventBusFactory()));
        Task<Storages.ValidateCredentialsRpcResponse> Validate(string account) => rpc.ValidateCredentials(new Storages.ValidateCredentialsEvent
        {
            TenantId = null, ProtocolType = Storages.ProtocolType.BoxSdk, VendorType = default,
            Credentials = JsonConvert.DeserializeAnonymousType(account, new { Credentials = "" })!.Credentials
        }, default);

        var accepted = await Validate(Account("secret"));
        var refused = await Validate(Account(string.Empty));

        Assert.Equal(RpcResponse.ResultType.Success, accepted.Result);
        Assert.Contains("\"EnterpriseId\":\"ent1\"", accepted.Credentials);
        Assert.Equal((RpcResponse.ResultType.Error, "REST_API_MSG_ACCOUNT_ERROR", null), (refused.Result, refused.ResponseKey, refused.Credentials));
    }

    private static Storages.CreateStorageEvent CreateRequest(string account) => new()
    {
        TenantId = null, ProtocolType = Storages.ProtocolType.BoxSdk, SameAccountStorages = [],
        AccountMessage = new Storages.AccountMessage { Credentials = JsonConvert.DeserializeAnonymousType(account, new { Credentials = "" })!.Credentials },
        StorageInformation = new Storages.CreateStorageInformation
        {
            Name = "box-storage", Source = """{"FolderPath":""}""", StorageFunctionality = "Scan", VendorType = default, ProtocolType = Storages.ProtocolType.BoxSdk,
            GroupId = "g1", AccountId = "acc1", StorageStatus = new Storages.StorageStatus { StatusType = 0 }
        }
    };

    private const string Storage = """{"Id":"st1","Name":"box-storage","AccountId":"acc1","Source":"{\"FolderPath\":\"\"}","StorageType":{"Name":"Box","ProtocolType":2,"VendorType":0}}""";

    private static string Account(string clientSecret)
    {
        var aes = new ManagedAesFactory().CreateManagedAes();
        var credentials = JsonConvert.SerializeObject(new
        {
            ClientId = "cid", ClientSecret = clientSecret.Length == 0 ? string.Empty : aes.EncryptUtf8ToBase64(clientSecret), EnterpriseId = "ent1",
            PrivateKey = aes.EncryptUtf8ToBase64("key"), JwtPrivateKeyPassword = aes.EncryptUtf8ToBase64("pw"), JwtPublicKeyId = "kid"
        });
        return JsonConvert.SerializeObject(new { Id = "acc1", Name = "box", Credentials = credentials, ProtocolType = 2 });
    }

    private static RequestDiscoveryEvent Request(DiscoveryInformation discoveryInformation, string storage = Storage) => new()
    {
        TenantId = null, ScanMetadata = """{"Id":"scan1","ExecutionId":"exec1","ScanType":1,"ScanConfig":{}}""", StorageMetadata = storage,
        AccountMetadata = Account("secret"), WorkflowMetadata = """{"Id":"wf1","Filters":{}}""", DiscoveryInformation = discoveryInformation
    };

    private static RequestTestStorageConnectionRpcEvent TestRequest(string account, string storage = Storage) => new()
    {
        TenantId = null, TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.BoxSdk),
        StorageMetadata = storage, AccountMetadata = account
    };
}
