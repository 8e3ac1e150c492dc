using System.Collections.Concurrent;
using System.Reflection;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;
using storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.amazonsdk.service.Tests;

/// <summary>
/// The worker's jobs through its own registrations, on the local RabbitMQ, Redis and moto S3 (.ci/servers.sh).
/// Bucket: root/a.txt, root/b.txt, root/sub/c.txt.
/// </summary>
public class AmazonSdkDiscoveryJobTests
{
    private const string Moto = "http://127.0.0.1:5000";
    private static readonly Lazy<Task<(ServiceProvider Services, EventBus Bus, string Bucket)>> Shared = new(Create);
    private static readonly ConcurrentDictionary<string, ConcurrentQueue<object>> Seen = new();

    internal sealed class RestDownloadResponse : RpcResponse
    {
        public RestDownloadObjectInformation? DownloadObjectInformation { get; set; }
    }

    private static async Task<(ServiceProvider, EventBus, string)> Create()
    {
        using var s3 = new AmazonS3Client("k", "s", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true });
        var bucket = $"b{Guid.NewGuid():N}";
        await s3.PutBucketAsync(bucket);
        foreach (var key in new[] { "root/a.txt", "root/b.txt", "root/sub/c.txt" })
            await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = "content of " + key });

        var services = new ServiceCollection();
        var program = typeof(DiscoveryService).Assembly.GetType("jalridex.mdss.discovery.amazonsdk.service.Program")!;
        foreach (var name in new[] { "ConfigureCache", "ConfigureEventBus", "ConfigureUtils", "ConfigureServices", "ConfigureFactories", "ConfigureLogging" })
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<IDiscoveryService>().OnStarted();
        foreach (var hosted in provider.GetServices<Microsoft.Extensions.Hosting.IHostedService>())
            await hosted.StartAsync(CancellationToken.None);

        var bus = await new EventBusFactory().CreateEventBus(new EventBusConfig());
        await Collect<ObjectDiscoveryFinishedEvent>(bus, nameof(ObjectDiscoveryFinishedEvent), m => m.ScanId);
        await Collect<DiscoveryRequestFinishedEvent>(bus, nameof(DiscoveryRequestFinishedEvent), m => m.ScanId);
        await Collect<StartDiscoveryEvent>(bus, nameof(StartDiscoveryEvent), m => m.ScanId);
        return (provider, bus, bucket);
    }

    private static Task Collect<T>(EventBus bus, string optionsName, Func<T, string> scanId) where T : EventBusInternalMessage =>
        bus.Subscribe<T>(DiscoveryEvents.GetOptions(optionsName), (m, _) =>
        {
            Seen.GetOrAdd(scanId(m), _ => new()).Enqueue(m);
            return Task.CompletedTask;
        });

    private static string Storage(string bucket) => JsonConvert.SerializeObject(new
    {
        Name = "s3", StorageType = new { ProtocolType = StorageProtocolType.AwsSdk, VendorType = 0 },
        Source = JsonConvert.SerializeObject(new { BucketName = bucket, FolderLocation = "root" })
    });

    private static string Account(string serviceUrl = Moto) => JsonConvert.SerializeObject(new
    {
        Id = "a", Credentials = JsonConvert.SerializeObject(new
        {
            AccessKeyId = "testing", Secret = "testing", RegionEndpoint = "us-east-1", UsePathStyleAddressing = true,
            ServiceUrl = new Dictionary<string, string> { ["s3ServiceUrl"] = serviceUrl }
        })
    });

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

    private static Task Discover(EventBus bus, string scanId, string bucket, string account, DiscoveryInformation discoveryInformation, object? filters = null) => bus.Publish(new RequestDiscoveryEvent
    {
        TenantId = "t1",
        ScanMetadata = JsonConvert.SerializeObject(new { Id = scanId, ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfigDto = new { } }),
        StorageMetadata = Storage(bucket), AccountMetadata = account,
        WorkflowMetadata = JsonConvert.SerializeObject(new { Id = "w", Filters = filters ?? new { } }),
        DiscoveryInformation = discoveryInformation
    }, DiscoveryEvents.GetDirectEventBusOptions("request_discovery_AwsSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_discovery_AwsSdk"));

    [Fact]
    public async Task Discovery_request_reports_each_file_then_the_folder_and_restarts_discovery_for_the_subfolder()
    {
        var (_, bus, bucket) = await Shared.Value;
        var scanId = "scan-" + Guid.NewGuid().ToString("N")[..8];

        await Discover(bus, scanId, bucket, Account(), new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk });

        var objects = await WaitFor<ObjectDiscoveryFinishedEvent>(scanId, 2);
        Assert.Equal(["root/a.txt", "root/b.txt"], objects.Select(o => o.ObjectInformation.Path).Order());
        Assert.All(objects, o => Assert.Equal(("content of " + o.ObjectInformation.Path).Length, o.DownloadObjectInformation.Length));
        var finished = Assert.Single(await WaitFor<DiscoveryRequestFinishedEvent>(scanId, 1));
        Assert.Equal(DiscoveryRequestFinishedState.StorageDiscoveryCompleted, finished.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState);
        var subfolder = Assert.IsType<DirectoryDiscoveryInformation>(Assert.Single(await WaitFor<StartDiscoveryEvent>(scanId, 1)).DiscoveryInformation);
        Assert.Equal("root/sub/", subfolder.DirectoryDetails);
    }

    [Fact]
    public async Task A_subfolder_is_requested_one_level_deeper_and_reported_finished_at_that_depth_as_no_root()
    {
        var (_, bus, bucket) = await Shared.Value;
        var (root, sub) = ("scan-" + Guid.NewGuid().ToString("N")[..8], "scan-" + Guid.NewGuid().ToString("N")[..8]);

        await Discover(bus, root, bucket, Account(), new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk });
        var subfolder = Assert.IsType<DirectoryDiscoveryInformation>(Assert.Single(await WaitFor<StartDiscoveryEvent>(root, 1)).DiscoveryInformation);
        await Discover(bus, sub, bucket, Account(), subfolder);

        var finished = Assert.Single(await WaitFor<DiscoveryRequestFinishedEvent>(sub, 1)).DiscoveryRequestFinishedInformation;
        Assert.Equal((1, "root/sub/", 1, false), (subfolder.Depth, finished.CurrentFolderDetails, finished.Depth, finished.EmptyFolderOrRoot));
    }

    [Fact]
    public async Task Discovery_request_reports_only_the_files_within_the_workflows_size_and_date_filters()
    {
        var (_, bus, _) = await Shared.Value;
        using var s3 = new AmazonS3Client("k", "s", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true });
        var bucket = $"b{Guid.NewGuid():N}";
        await s3.PutBucketAsync(bucket);
        await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "root/small.txt", ContentBody = "small" });
        await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "root/large.txt", ContentBody = new string('x', 68) });
        var (bySize, byDate) = ("scan-" + Guid.NewGuid().ToString("N")[..8], "scan-" + Guid.NewGuid().ToString("N")[..8]);

        await Discover(bus, bySize, bucket, Account(), new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk }, new { MaximumSize = 30 });
        await Discover(bus, byDate, bucket, Account(), new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk }, new { MinimumDateTime = DateTime.UtcNow.AddDays(1) });

        await WaitFor<DiscoveryRequestFinishedEvent>(bySize, 1);
        await WaitFor<DiscoveryRequestFinishedEvent>(byDate, 1);
        Assert.Equal(["root/small.txt"], Seen[bySize].OfType<ObjectDiscoveryFinishedEvent>().Select(o => o.ObjectInformation.Path));
        Assert.Empty(Seen[byDate].OfType<ObjectDiscoveryFinishedEvent>());
    }

    [Fact]
    public async Task Discovery_request_the_storage_refuses_reports_failed()
    {
        var (_, bus, bucket) = await Shared.Value;
        var scanId = "scan-" + Guid.NewGuid().ToString("N")[..8];

        await Discover(bus, scanId, "missing" + bucket, Account(), new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk });

        var finished = Assert.Single(await WaitFor<DiscoveryRequestFinishedEvent>(scanId, 1));
        Assert.Equal(DiscoveryRequestFinishedState.StorageDiscoveryFailed, finished.DiscoveryRequestFinishedInformation.DiscoveryRequestFinishedState);
    }

    [Fact]
    public async Task Rediscovery_of_a_known_file_reports_it_under_its_file_id()
    {
        var (_, bus, bucket) = await Shared.Value;
        var (scanId, fileId) = ("scan-" + Guid.NewGuid().ToString("N")[..8], Guid.NewGuid().ToString());
        var known = new ObjectInformation(scanId, "a.txt", "root/a.txt", "h", 21, "{}", DateTime.UtcNow, DateTime.UtcNow, fileId);

        await Discover(bus, scanId, bucket, Account(), new ObjectDiscoveryInformation { StorageProtocolType = StorageProtocolType.AwsSdk, ObjectMetadata = JsonConvert.SerializeObject(known) });

        Assert.Equal(fileId, Assert.Single(await WaitFor<ObjectDiscoveryFinishedEvent>(scanId, 1)).ObjectInformation.Id);
    }

    [Fact]
    public async Task Connection_test_with_credentials_the_storage_refuses_fails()
    {
        var (_, bus, bucket) = await Shared.Value;
        var options = DiscoveryEvents.GetDirectEventBusOptions("request_test_storage_connection_AwsSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_test_storage_connection_AwsSdk");
        RequestTestStorageConnectionRpcEvent Request(string account) => new()
        {
            TenantId = "t1",
            TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.AwsSdk), StorageMetadata = Storage(bucket), AccountMetadata = account
        };

        var good = await bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(Request(Account()), options);
        var refused = await bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(Request(Account("http://127.0.0.1:9")), options);

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, good.Result);
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, refused.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", refused.ResponseKey);
    }

    [Fact]
    public async Task Download_information_lets_the_file_be_fetched()
    {
        var (_, bus, bucket) = await Shared.Value;

        var response = await bus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, RestDownloadResponse>(new GenerateDownloadObjectInformationRpcEvent
        {
            TenantId = "t1",
            ObjectPath = "root/a.txt", StorageMessage = Storage(bucket), AccountMetadata = Account(), ObjectStorageMetadata = "{}",
            ProtocolType = StorageProtocolType.AwsSdk, ObjectSize = 19
        }, DiscoveryEvents.GetDirectEventBusOptions("request_object_download_AwsSdk_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, "request_object_download_AwsSdk"));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        using var http = new HttpClient();
        Assert.Equal("content of root/a.txt", await http.GetStringAsync(response.DownloadObjectInformation!.DownloadEndpoint));
    }

    [Fact]
    public async Task Scan_stopped_cancels_the_scans_running_discoveries()
    {
        var (services, bus, _) = await Shared.Value;
        var scanId = "scan-" + Guid.NewGuid().ToString("N")[..8];
        var running = services.GetRequiredService<ICancellationEventHandler>().RegisterCancellationToken(Guid.NewGuid(), scanId).Token;

        await bus.Publish(new ScanStoppedEvent { ScanId = scanId, TenantId = "t1" }, EventBusOptions.ForFanoutPublisher("scan_fanout", new FanoutPublisherQueueOptions()));

        await Task.Delay(TimeSpan.FromSeconds(10), running).ContinueWith(_ => { });
        Assert.True(running.IsCancellationRequested);
    }

    [Fact]
    public async Task Storages_service_rpcs_create_a_reachable_storage_and_fail_the_connection_test_of_a_refused_one()
    {
        var (_, bus, bucket) = await Shared.Value;
        var source = JsonConvert.SerializeObject(new { BucketName = bucket, FolderLocation = "root" });
        storages.AccountMessage AccountOf(string account) => new() { Credentials = JsonConvert.DeserializeAnonymousType(account, new { Credentials = "" })!.Credentials };

        var created = await bus.PublishRpc<storages.CreateStorageEvent, storages.CreateStorageRpcResponse>(new storages.CreateStorageEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AwsSdk, AccountMessage = AccountOf(Account()), SameAccountStorages = [],
            StorageInformation = new storages.CreateStorageInformation
            {
                Name = "new", Source = source, StorageFunctionality = "{}", VendorType = default, ProtocolType = storages.ProtocolType.AwsSdk,
                GroupId = "g", AccountId = "a", StorageStatus = storages.StorageStatus.Operational()
            }
        }, DiscoveryEvents.GetDirectEventBusOptions("create_storage_AwsSdk_queue", "storages_specific_storage", "create_storage_AwsSdk"));
        var tested = await bus.PublishRpc<storages.TestingStorageConnectionEvent, storages.TestingStorageConnectionRpcResponse>(new storages.TestingStorageConnectionEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AwsSdk, AccountMessage = AccountOf(Account("http://127.0.0.1:9")), StorageMessage = created.StorageMessage!,
            StorageId = created.StorageMessage!.Id, GroupId = "g", AccountId = "a"
        }, DiscoveryEvents.GetDirectEventBusOptions("test_connection_storage_AwsSdk_queue", "storages_specific_storage", "test_connection_storage_AwsSdk"));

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
    public async Task Storage_on_a_bucket_folder_another_storage_of_any_account_covers_is_not_unique()
    {
        var response = await new StorageRequestsHandler(null!, null!, null!, null!).VerifyStorageUniqueness(new storages.VerifyStorageUniquenessEvent
        {
            TenantId = "t1", ProtocolType = default, Storage = Stored("new", "a1", "{\"BucketName\":\"b\",\"FolderLocation\":\"docs/\"}"), SameVendorTypeStorages = [Stored("old", "a2", "{\"BucketName\":\"b\",\"FolderLocation\":\"docs\"}")]
        }, CancellationToken.None);

        Assert.False(response.IsUnique);
    }

    private static string Credentials(string serviceUrl = Moto) => JsonConvert.DeserializeAnonymousType(Account(serviceUrl), new { Credentials = "" })!.Credentials;

    [Fact]
    public async Task Storage_content_lists_the_folders_files_and_subfolders_filtered_by_name_and_fails_on_a_refused_endpoint()
    {
        var (_, bus, bucket) = await Shared.Value;
        storages.EnumerateStorageContentEvent Request(string credentials, object filter) => new()
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AwsSdk, Storage = Storage(bucket), AccountMessage = new() { Credentials = credentials },
            Content = System.Text.Json.JsonSerializer.SerializeToElement(filter)
        };
        var options = DiscoveryEvents.GetDirectEventBusOptions("enumerate_storage_content_AwsSdk_queue", "storages_specific_storage", "enumerate_storage_content_AwsSdk");

        var all = await bus.PublishRpc<storages.EnumerateStorageContentEvent, storages.EnumerateStorageContentRpcResponse>(Request(Credentials(), new { }), options);
        var named = await bus.PublishRpc<storages.EnumerateStorageContentEvent, storages.EnumerateStorageContentRpcResponse>(Request(Credentials(), new storages.StorageFilter("SU", storages.FilterType.ByName)), options);
        var refused = await bus.PublishRpc<storages.EnumerateStorageContentEvent, storages.EnumerateStorageContentRpcResponse>(Request(Credentials("http://127.0.0.1:9"), new { }), options);

        Assert.Equal(["root/a.txt", "root/b.txt", "root/sub/"], all.ContentCollection!.Select(c => c.GetProperty("Id").GetString()).Order());
        Assert.Equal("sub", Assert.Single(named.ContentCollection!).GetProperty("Name").GetString());
        Assert.Equal((RpcResponse.ResultType.Error, "REST_API_MSG_REQUEST_STORAGE_LOCATIONS_FAILED"), (refused.Result, refused.ResponseKey));
    }

    [Fact]
    public async Task Account_storage_units_are_the_buckets_its_keys_list()
    {
        var (_, bus, bucket) = await Shared.Value;

        var units = await bus.PublishRpc<storages.EnumerateAccountAvailableStorageUnitsEvent, storages.EnumerateAccountAvailableStorageUnitsRpcResponse>(new storages.EnumerateAccountAvailableStorageUnitsEvent
        {
            TenantId = "t1", ProtocolType = storages.ProtocolType.AwsSdk, Credentials = Credentials()
        }, DiscoveryEvents.GetDirectEventBusOptions("enumerate_account_available_storage_units_AwsSdk_queue", "storages_specific_storage", "enumerate_account_available_storage_units_AwsSdk"));

        Assert.Equal(RpcResponse.ResultType.Success, units.Result);
        Assert.Contains(bucket, units.ContentCollection!.Select(u => u.GetProperty("AutodiscoverySource").GetString()));
    }

    [Fact]
    public async Task Account_storages_tested_again_each_report_operational_or_the_tests_error()
    {
        var (_, bus, bucket) = await Shared.Value;
        var finished = new ConcurrentDictionary<string, storages.TestStorageFinishedEvent>();
        await bus.Subscribe<storages.TestStorageFinishedEvent>(storages.StoragesEvents.GetOptions(storages.StoragesEvents.TestStorageFinishedEvent),
            (e, _) => { finished[e.StorageId] = e; return Task.CompletedTask; });
        var (reachable, missing) = ("s" + Guid.NewGuid().ToString("N"), "s" + Guid.NewGuid().ToString("N"));

        await bus.Publish(new storages.TestStoragesSpecificEvent
        {
            TenantId = "t1", AccountMessage = new() { Credentials = Credentials() },
            StoragesMessage = [Stored(reachable, "a", JsonConvert.SerializeObject(new { BucketName = bucket })), Stored(missing, "a", JsonConvert.SerializeObject(new { BucketName = "missing" + bucket }))]
        }, DiscoveryEvents.GetDirectEventBusOptions("test_storages_AwsSdk_queue", "storages_specific_storage", "test_storages_AwsSdk"));

        for (var i = 0; i < 300 && !(finished.ContainsKey(reachable) && finished.ContainsKey(missing)); i++) await Task.Delay(100);
        Assert.Equal((int)storages.StatusType.Operational, finished[reachable].StorageStatus.StatusType);
        Assert.Equal(((int)storages.StatusType.Error, "REST_API_MSG_TEST_STORAGE_FAILED"), (finished[missing].StorageStatus.StatusType, finished[missing].StorageStatus.Message));
    }

    [Fact]
    public async Task Account_autodiscovery_asks_to_add_each_bucket_no_storage_of_the_account_is_on()
    {
        var (_, bus, bucket) = await Shared.Value;
        using var s3 = new AmazonS3Client("k", "s", new AmazonS3Config { ServiceURL = Moto, ForcePathStyle = true });
        var other = $"b{Guid.NewGuid():N}";
        await s3.PutBucketAsync(other);
        var expected = (await s3.ListBucketsAsync()).Buckets.Count - 1;
        var account = "a" + Guid.NewGuid().ToString("N");
        var added = new ConcurrentQueue<storages.AddStorageRequestEvent>();
        await bus.Subscribe<storages.AddStorageRequestEvent>(storages.StoragesEvents.GetOptions(storages.StoragesEvents.AddStorageRequest),
            (e, _) => { if (e.AccountId == account) added.Enqueue(e); return Task.CompletedTask; });

        await bus.Publish(new storages.ProcessAccountStorageUnitsEvent
        {
            TenantId = "t1", Credentials = Credentials(), GroupId = "g", AccountId = account, Storages = [Stored("old", account, JsonConvert.SerializeObject(new { BucketName = bucket }))]
        }, DiscoveryEvents.GetDirectEventBusOptions("process_account_storage_units_AwsSdk_queue", "storages_specific_storage", "process_account_storage_units_AwsSdk"));

        for (var i = 0; i < 300 && added.Count < expected; i++) await Task.Delay(100);
        var buckets = added.Select(e => JsonConvert.DeserializeAnonymousType(e.StorageInformation.Source!, new { BucketName = "" })!.BucketName).ToList();
        Assert.Contains(other, buckets);
        Assert.DoesNotContain(bucket, buckets);
        Assert.Equal((storages.ProtocolType.AwsSdk, "g"), (added.First().StorageInformation.ProtocolType, added.First().GroupId));
    }
}
