using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.googlecloud.service.Tests;

public sealed class GoogleCloudDiscoveryWorkerTests(WorkerFixture worker) : IClassFixture<WorkerFixture>
{
    private static ScanMessage Scan() => new()
    {
        Id = Guid.NewGuid().ToString("N"), ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfig = new ScanConfigMessage()
    };

    [Fact]
    public async Task Discovery_of_a_folder_finishes_each_file_and_starts_discovery_of_the_subfolder()
    {
        var bucket = WorkerFixture.CreateBucket("a.txt", "b.txt", "sub/c.txt");
        var scan = Scan();

        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null,
            ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!,
            StorageMetadata = WorkerFixture.Storage(bucket),
            AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
            WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.GoogleCloudSdk }
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        var objects = await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 2);
        Assert.Equal(["a.txt", "b.txt"], objects.Select(o => o.ObjectInformation.Path).Order());
        Assert.All(objects, o => Assert.IsType<RestDownloadObjectInformation>(o.DownloadObjectInformation));
        var finished = Assert.Single(await worker.WaitFor<DiscoveryRequestFinishedEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Equal(["sub/"], finished.DiscoveryRequestFinishedInformation.SubFolders);
        var start = Assert.Single(await worker.WaitFor<StartDiscoveryEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Equal("sub/", Assert.IsType<DirectoryDiscoveryInformation>(start.DiscoveryInformation).DirectoryDetails);
    }

    [Fact]
    public async Task Discovery_of_a_storage_on_a_folder_keeps_to_that_folder()
    {
        var bucket = WorkerFixture.CreateBucket("docs/a.txt", "docs-other.txt", "docs2/x.txt");
        var scan = Scan();

        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null,
            ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!,
            StorageMetadata = WorkerFixture.Storage(bucket, "docs"),
            AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
            WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.GoogleCloudSdk }
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 1);
        var finished = Assert.Single(await worker.WaitFor<DiscoveryRequestFinishedEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Empty(finished.DiscoveryRequestFinishedInformation.SubFolders ?? []);
        Assert.Equal(["docs/a.txt"], worker.Published.OfType<ObjectDiscoveryFinishedEvent>().Where(e => e.ScanId == scan.Id).Select(o => o.ObjectInformation.Path));
    }

    [Fact]
    public async Task Connection_test_passes_with_the_account_key_and_fails_with_a_wrong_one()
    {
        var bucket = WorkerFixture.CreateBucket();

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, (await worker.TestConnection(bucket, WorkerFixture.Key)).Result);
        var wrong = await worker.TestConnection(bucket, WorkerFixture.WrongKey);
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, wrong.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", wrong.ResponseKey);
    }

    [Fact]
    public async Task Download_information_lets_the_file_be_fetched()
    {
        var bucket = WorkerFixture.CreateBucket("docs/report.txt");

        var response = await worker.Bus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, GenerateObjectDownloadInformationRpcResponse>(
            new GenerateDownloadObjectInformationRpcEvent
            {
                TenantId = null, ObjectPath = "docs/report.txt", ObjectSize = 22, ObjectStorageMetadata = "{}",
                StorageMessage = WorkerFixture.Storage(bucket), AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
                ProtocolType = StorageProtocolType.GoogleCloudSdk
            }, WorkerFixture.Options(DiscoveryEvents.RequestObjectDownloadKeyPrefix));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        var link = Assert.IsType<RestDownloadObjectInformation>(response.DownloadObjectInformation);
        Assert.Equal("content of docs/report.txt", await new HttpClient().GetStringAsync(link.DownloadEndpoint));
    }

    [Fact]
    public async Task Storages_service_connection_test_passes_on_a_folder_of_several_objects_and_the_account_lists_its_buckets()
    {
        var bucket = WorkerFixture.CreateBucket("a.txt", "b.txt", "c.txt");
        async Task<Storages.TestingStorageConnectionRpcResponse> Test(string key) =>
            await worker.Bus.PublishRpc<Storages.TestingStorageConnectionEvent, Storages.TestingStorageConnectionRpcResponse>(new Storages.TestingStorageConnectionEvent
            {
                TenantId = null, StorageId = "s1", GroupId = "g1", AccountId = "a1", ProtocolType = Storages.ProtocolType.GoogleCloudSdk,
                AccountMessage = new Storages.AccountMessage { Credentials = JsonParser<object>.Serialize(new { Json = key, UseAdc = false })! },
                StorageMessage = new Storages.StorageMessage
                {
                    Id = "s1", Name = "storage", StorageFunctionality = "Scan", AccountId = "a1", GroupId = "g1",
                    Source = JsonParser<object>.Serialize(new { BucketName = bucket, FolderLocation = "" })!,
                    StorageType = new Storages.StorageType("storage", 0, (int)Storages.ProtocolType.GoogleCloudSdk, 0), StorageStatus = new Storages.StorageStatus { StatusType = 0 }
                }
            }, Storages.StoragesEvents.GetDirectEventBusOptions("test_connection_storage_GoogleCloudSdk_queue", "storages_specific_storage", "test_connection_storage_GoogleCloudSdk"));

        var passed = await Test(WorkerFixture.Key);
        Assert.Equal(RpcResponse.ResultType.Success, passed.Result);
        Assert.Equal("s1", passed.StorageMessage!.Id);
        Assert.Equal(RpcResponse.ResultType.Error, (await Test(WorkerFixture.WrongKey)).Result);

        var sources = await worker.Bus.PublishRpc<Storages.EnumerateAccountSourcesEvent, Storages.EnumerateAccountSourcesRpcResponse>(new Storages.EnumerateAccountSourcesEvent
        {
            TenantId = null, ProtocolType = Storages.ProtocolType.GoogleCloudSdk, VendorType = default, Content = System.Text.Json.JsonSerializer.SerializeToElement(new { }),
            AccountMessage = new Storages.AccountMessage { Credentials = JsonParser<object>.Serialize(new { Json = WorkerFixture.Key, UseAdc = false })! }
        }, Storages.StoragesEvents.GetDirectEventBusOptions("enumerate_account_sources_GoogleCloudSdk_queue", "storages_specific_storage", "enumerate_account_sources_GoogleCloudSdk"));
        Assert.Contains(bucket, sources.Sources!);
    }
}

public sealed class GoogleCloudScanStoppedTests() : jalridex.mdss.discovery.Tests.ScanStoppedTests(System.Reflection.Assembly.Load("jalridex.mdss.discovery.googlecloud.service"));
