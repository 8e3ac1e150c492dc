/*
 * Runs the blob discovery worker in-process and drives it only through the event bus, checking the
 * events and RPC replies it sends back. Create builds the worker once from its own Program
 * configuration methods, makes a fresh container with three blobs, starts the hosted services, and
 * subscribes a second bus to three outgoing event types. Those subscriptions file every message
 * under its scan id in Seen, and WaitFor polls that map, so each test picks a new scan id to keep
 * its events apart. All tests share one provider, bus and container, so none may change the seeded
 * blobs.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.azureblob.service.Tests;

/// <summary>
/// The worker's jobs through its own registrations, on the local RabbitMQ, Redis, azurite and the Graph stand-in's token
/// endpoint (.ci/servers.sh, .ci/env.sh). Container: root/a.txt, root/b.txt, root/sub/c.txt.
/// </summary>
public class AzureBlobDiscoveryJobTests
{
    /// <summary>
    /// Started on first access and awaited by every test, so Create runs once per test process and
    /// tests that start together wait on the same task; the third element holds the container name
    /// despite its label.
    /// </summary>
    private static readonly Lazy<Task<(ServiceProvider Services, EventBus Bus, string Bucket)>> Shared = new(Create);
    private static readonly ConcurrentDictionary<string, ConcurrentQueue<object>> Seen = new();

    /// <summary>
    /// Types the reply's download information as RestDownloadObjectInformation, so the test can
    /// read DownloadEndpoint from it directly.
    /// </summary>
    internal sealed class RestDownloadResponse : RpcResponse
    {
        public RestDownloadObjectInformation? DownloadObjectInformation { get; set; }
    }

    /// <summary>
    /// Calls each private static Configure method of Program by reflection with the same
    /// ServiceCollection, so the test gets the worker's real registrations; the container and blobs
    /// exist before the hosted services start, and the subscriptions are in place before any test
    /// can publish.
    /// </summary>
    private static async Task<(ServiceProvider, EventBus, string)> Create()
    {
        var services = new ServiceCollection();
        var program = typeof(DiscoveryService).Assembly.GetType("jalridex.mdss.discovery.azureblob.service.Program")!;
        foreach (var name in new[] { "ConfigureCache", "ConfigureServices", "ConfigureEventBus", "ConfigureUtils", "ConfigureFactories", "ConfigureLogging" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        var provider = services.BuildServiceProvider();
        // "c" plus 32 lowercase hex digits gives a 33-character name of lowercase letters and
        // digits, which fits blob container naming and is new on each run.
        var container = $"c{Guid.NewGuid():N}";
        var containerClient = provider.GetRequiredService<IAzureBlobClientFactory>().GetBlobContainerClient(Credentials(), container);
        await containerClient.CreateAsync();
        foreach (var name in new[] { "root/a.txt", "root/b.txt", "root/sub/c.txt" })
            await containerClient.GetBlobClient(name).UploadAsync(BinaryData.FromString("content of " + name));

        await provider.GetRequiredService<IDiscoveryService>().OnStarted();
        // BuildServiceProvider does not start hosted services, so they are started by hand;
        // without this the worker's hosted services would not run.
        foreach (var hosted in provider.GetServices<Microsoft.Extensions.Hosting.IHostedService>())
            await hosted.StartAsync(CancellationToken.None);

        var bus = await new EventBusFactory().CreateEventBus(new EventBusConfig());
        await Collect<ObjectDiscoveryFinishedEvent>(bus, nameof(ObjectDiscoveryFinishedEvent), m => m.ScanId);
        await Collect<DiscoveryRequestFinishedEvent>(bus, nameof(DiscoveryRequestFinishedEvent), m => m.ScanId);
        await Collect<StartDiscoveryEvent>(bus, nameof(StartDiscoveryEvent), m => m.ScanId);
        return (provider, bus, container);
    }

    /// <summary>
    /// Subscribes with the named options from DiscoveryEvents; the handler only files each message
    /// under the scan id the selector reads from it.
    /// </summary>
    private static Task Collect<T>(EventBus bus, string optionsName, Func<T, string> scanId) where T : EventBusInternalMessage =>
        bus.Subscribe<T>(DiscoveryEvents.GetOptions(optionsName), (m, _) =>
        {
            Seen.GetOrAdd(scanId(m), _ => new()).Enqueue(m);
            return Task.CompletedTask;
        });

    /// <summary>
    /// Source is itself serialized JSON, so the storage metadata nests it as an escaped string.
    /// </summary>
    private static string Storage(string container) => JsonConvert.SerializeObject(new
    {
        Name = "blob", StorageType = new { ProtocolType = StorageProtocolType.AzureBlobSdk, VendorType = 0 },
        Source = JsonConvert.SerializeObject(new { Container = container })
    });

    // The Graph stand-in's default app; the secret is stored AES-encrypted.
    private static AzureBlobCredentialsMessage Credentials(string secret = "local-secret") => new()
    {
        StorageAccount = "devstoreaccount1", TenantId = "local-tenant", ClientId = "local-client",
        ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64(secret)
    };

    /// <summary>
    /// The credentials message is serialized again as a string inside the account; passing
    /// "wrong-secret" builds an account the services are expected to refuse.
    /// </summary>
    private static string Account(string secret = "local-secret") => JsonConvert.SerializeObject(new { Id = "a", Credentials = JsonConvert.SerializeObject(Credentials(secret)) });

    /// <summary>
    /// Polls every 100 ms for up to 300 rounds, about 30 seconds, returning once at least count
    /// messages of type T are filed; on timeout it returns what arrived instead of throwing, so the
    /// caller's assertion shows the actual list. Seen[scanId] cannot throw there, because GetOrAdd
    /// in the loop created the entry. A result can exceed count, so callers expecting exactly one
    /// still use Assert.Single.
    /// </summary>
    private static async Task<List<T>> WaitFor<T>(string scanId, int count)
    {
        for (var i = 0; i < 300; i++)
        {
            var found = Seen.GetOrAdd(scanId, _ => new()).OfType<T>().ToList();
            if (found.Count >= count) return found;
            await Task.Delay(100);
        }
        return Seen[scanId].OfType<T>().ToList();
    }

    [Fact]
    public async Task Discovery_request_reports_each_file_then_the_folder_and_restarts_discovery_for_the_subfolder()
    {
        var (_, bus, container) = await Shared.Value;
        var scanId = "scan-" + Guid.NewGuid().ToString("N")[..8];

        // Sent straight to the AzureBlobSdk request queue on the discovery-to-SDK exchange, asking
        // for the "root/" directory of the shared container.
        await bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = "t1",
            ScanMetadata = JsonConvert.SerializeObject(new { Id = scanId, ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfigDto = new { } }),
            StorageMetadata = Storage(container), AccountMetadata = Account(),
            WorkflowMetadata = JsonConvert.SerializeObject(new { Id = "w", Filters = new { } }),
            DiscoveryInformation = new DirectoryDiscoveryInformation("root/", "e1", StorageProtocolType.AzureBlobSdk)
        }, DiscoveryEvents.GetDirectEventBusOptions("request_discovery_AzureBlobSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_discovery_AzureBlobSdk"));

        var objects = await WaitFor<ObjectDiscoveryFinishedEvent>(scanId, 2);
        // Paths come back as container name, slash, blob name, so slicing off container.Length + 1
        // characters leaves e.g. "root/a.txt"; sorting removes any dependence on arrival order.
        Assert.Equal(["root/a.txt", "root/b.txt"], objects.Select(o => o.ObjectInformation.Path[(container.Length + 1)..]).Order());
        var finished = Assert.Single(await WaitFor<DiscoveryRequestFinishedEvent>(scanId, 1));
        Assert.Equal(DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted, finished.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState);
        // The file in the subfolder is not reported here; the subfolder comes back as one
        // StartDiscoveryEvent for "root/sub/".
        var subfolder = Assert.IsType<DirectoryDiscoveryInformation>(Assert.Single(await WaitFor<StartDiscoveryEvent>(scanId, 1)).DiscoveryInformation);
        Assert.Equal("root/sub/", subfolder.DirectoryDetails);
    }

    [Fact]
    public async Task Connection_test_passes_for_the_container_and_fails_for_one_that_does_not_exist()
    {
        var (_, bus, container) = await Shared.Value;
        var options = DiscoveryEvents.GetDirectEventBusOptions("request_test_storage_connection_AzureBlobSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_test_storage_connection_AzureBlobSdk");
        RequestTestStorageConnectionRpcEvent Request(string name) => new()
        {
            TenantId = "t1",
            TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.AzureBlobSdk), StorageMetadata = Storage(name), AccountMetadata = Account()
        };

        // Appending "x" to the unique container name gives a container that was never created.
        var good = await bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(Request(container), options);
        var refused = await bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(Request(container + "x"), options);

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, good.Result);
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, refused.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", refused.ResponseKey);
    }

    [Fact]
    public async Task Download_information_for_the_path_the_worker_publishes_lets_the_file_be_fetched()
    {
        var (_, bus, container) = await Shared.Value;

        // The path as discovery publishes it (and 037 sends it back): the container, then the blob name.
        var response = await bus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, RestDownloadResponse>(new GenerateDownloadObjectInformationRpcEvent
        {
            TenantId = "t1",
            ObjectPath = container + "/root/a.txt", StorageMessage = Storage(container), AccountMetadata = Account(), ObjectStorageMetadata = "{}",
            ProtocolType = StorageProtocolType.AzureBlobSdk, ObjectSize = 19
        }, DiscoveryEvents.GetDirectEventBusOptions("request_object_download_AzureBlobSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_object_download_AzureBlobSdk"));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        using var http = new HttpClient();
        // The endpoint is fetched with a bare HttpClient carrying no credentials, so the returned
        // URL alone must grant read access.
        Assert.Equal("content of root/a.txt", await http.GetStringAsync(response.DownloadObjectInformation!.DownloadEndpoint));
    }

    [Fact]
    public async Task Scan_stopped_cancels_the_scans_running_discoveries()
    {
        var (services, bus, _) = await Shared.Value;
        var scanId = "scan-" + Guid.NewGuid().ToString("N")[..8];
        // The registered token stands for a running discovery of this scan; ScanStoppedEvent for
        // the same scan id must cancel it.
        var running = services.GetRequiredService<ICancellationEventHandler>().RegisterCancellationToken(Guid.NewGuid(), scanId).Token;

        await bus.Publish(new ScanStoppedEvent { ScanId = scanId, TenantId = "t1" }, EventBusOptions.ForFanoutPublisher("scan_fanout", new FanoutPublisherQueueOptions()));

        // Waits up to 10 seconds but ends early when the token fires; ContinueWith swallows the
        // cancellation so the assertion decides the outcome.
        await Task.Delay(TimeSpan.FromSeconds(10), running).ContinueWith(_ => { });
        Assert.True(running.IsCancellationRequested);
    }

    [Fact]
    public async Task Storages_service_rpcs_create_a_reachable_storage_and_fail_the_connection_test_of_a_refused_one()
    {
        var (_, bus, container) = await Shared.Value;
        var source = JsonConvert.SerializeObject(new { Container = container });
        // Pulls the inner Credentials string out of the Account JSON, as the storages messages
        // take the credentials without the account wrapper.
        storages.AccountMessage AccountOf(string account) => new() { Credentials = JsonConvert.DeserializeAnonymousType(account, new { Credentials = "" })!.Credentials };

        var created = await bus.PublishRpc<storages.CreateStorageEvent, storages.CreateStorageRpcResponse>(new storages.CreateStorageEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AzureBlobSdk, AccountMessage = AccountOf(Account()), SameAccountStorages = [],
            StorageInformation = new storages.CreateStorageInformation
            {
                Name = "new", Source = source, StorageFunctionality = "{}", VendorType = default, ProtocolType = storages.ProtocolType.AzureBlobSdk,
                GroupId = "g", AccountId = "a", StorageStatus = storages.StorageStatus.Operational()
            }
        }, DiscoveryEvents.GetDirectEventBusOptions("create_storage_AzureBlobSdk_queue", "storages_specific_storage", "create_storage_AzureBlobSdk"));
        // Tests the storage just created, reusing its returned message and Id, but with
        // credentials from "wrong-secret".
        var tested = await bus.PublishRpc<storages.TestingStorageConnectionEvent, storages.TestingStorageConnectionRpcResponse>(new storages.TestingStorageConnectionEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AzureBlobSdk, AccountMessage = AccountOf(Account("wrong-secret")), StorageMessage = created.StorageMessage!,
            StorageId = created.StorageMessage!.Id, GroupId = "g", AccountId = "a"
        }, DiscoveryEvents.GetDirectEventBusOptions("test_connection_storage_AzureBlobSdk_queue", "storages_specific_storage", "test_connection_storage_AzureBlobSdk"));

        Assert.Equal(RpcResponse.ResultType.Success, created.Result);
        Assert.Equal(source, created.StorageMessage!.Source);
        Assert.Equal(RpcResponse.ResultType.Error, tested.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", tested.ResponseKey);
    }

    private static storages.StorageMessage Stored(string id, string account, string source) => new()
    {
        Id = id, Name = id, Source = source, StorageFunctionality = "{}", StorageType = new storages.StorageType("t", 2, 0, 0),
        StorageStatus = storages.StorageStatus.Operational(), AccountId = account, GroupId = "g"
    };

    [Fact]
    public async Task Same_container_name_in_another_storage_account_is_unique()
    {
        // All four handler dependencies are null, so this check runs without the bus or any
        // service; both storages name container "c" but belong to accounts a1 and a2, and must
        // count as unique.
        var response = await new StorageRequestsHandler(null!, null!, null!, null!).VerifyStorageUniqueness(new storages.VerifyStorageUniquenessEvent
        {
            TenantId = "t1", ProtocolType = default, Storage = Stored("new", "a1", "{\"Container\":\"c\"}"), SameVendorTypeStorages = [Stored("old", "a2", "{\"Container\":\"c\"}")]
        }, CancellationToken.None);

        Assert.True(response.IsUnique);
    }

    [Fact]
    public async Task Account_sources_are_its_containers_and_a_wrong_key_fails_the_listing()
    {
        var (_, bus, container) = await Shared.Value;
        Task<storages.EnumerateAccountSourcesRpcResponse> Sources(string account) => bus.PublishRpc<storages.EnumerateAccountSourcesEvent, storages.EnumerateAccountSourcesRpcResponse>(new storages.EnumerateAccountSourcesEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AzureBlobSdk, VendorType = default, Content = System.Text.Json.JsonSerializer.SerializeToElement(new { }),
            AccountMessage = new() { Credentials = JsonConvert.DeserializeAnonymousType(account, new { Credentials = "" })!.Credentials }
        }, DiscoveryEvents.GetDirectEventBusOptions("enumerate_account_sources_AzureBlobSdk_queue", "storages_specific_storage", "enumerate_account_sources_AzureBlobSdk"));

        var sources = await Sources(Account());
        var refused = await Sources(Account("wrong-secret"));

        Assert.Contains(container, sources.Sources!);
        // Compared as one tuple: a refused listing must give Error, the account error key and no
        // source list.
        Assert.Equal((RpcResponse.ResultType.Error, "REST_API_MSG_ACCOUNT_ERROR", null), (refused.Result, refused.ResponseKey, refused.Sources));
    }
}
