using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.onedrive.service.Tests;

public sealed class OneDriveDiscoveryWorkerTests(WorkerFixture worker) : IClassFixture<WorkerFixture>
{
    private async Task<(ScanMessage Scan, List<ObjectDiscoveryFinishedEvent> Objects)> DiscoverDriveRoot(string upn, DiscoveryInformation? information = null)
    {
        var scan = new ScanMessage { Id = Guid.NewGuid().ToString("N"), ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfig = new ScanConfigMessage() };
        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null,
            ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!,
            StorageMetadata = WorkerFixture.Storage(),
            AccountMetadata = WorkerFixture.AccountMetadata("local-secret"),
            WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = information ?? new DirectoryDiscoveryInformation(
                JsonParser<OneDriveDirectoryDetails>.Serialize(new OneDriveDirectoryDetails(upn, upn, "", "microsoft.graph.user"))!, "e1", StorageProtocolType.GraphSdk)
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));
        return (scan, await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 2));
    }

    [Fact]
    public async Task Discovery_of_a_folder_finishes_each_file_and_starts_discovery_of_the_subfolder()
    {
        var upn = WorkerFixture.CreateDrive("a.txt", "b.txt", "sub/c.txt");

        var (scan, objects) = await DiscoverDriveRoot(upn);

        Assert.Equal(["a.txt", "b.txt"], objects.Select(o => o.ObjectInformation.Name).Order());
        Assert.All(objects, o => Assert.IsType<RestDownloadObjectInformation>(o.DownloadObjectInformation));
        var start = Assert.Single(await worker.WaitFor<StartDiscoveryEvent>(e => e.ScanId == scan.Id, 1));
        var folder = JsonParser<OneDriveDirectoryDetails>.Deserialize(Assert.IsType<DirectoryDiscoveryInformation>(start.DiscoveryInformation).DirectoryDetails);
        Assert.Equal(upn, folder.DriveId);
        Assert.NotEqual("", folder.FolderId);
    }

    [Fact]
    public async Task Storage_discovery_starts_discovery_of_each_licensed_users_drive()
    {
        var upn = WorkerFixture.CreateDrive();
        var scan = new ScanMessage { Id = Guid.NewGuid().ToString("N"), ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfig = new ScanConfigMessage() };

        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null, ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!, StorageMetadata = WorkerFixture.Storage(),
            AccountMetadata = WorkerFixture.AccountMetadata("local-secret"), WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.GraphSdk }
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        var finished = Assert.Single(await worker.WaitFor<DiscoveryRequestFinishedEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Contains(finished.DiscoveryRequestFinishedInformation.SubFolders, f => JsonParser<OneDriveDirectoryDetails>.Deserialize(f).DriveId == upn);
    }

    [Fact]
    public async Task Connection_test_passes_with_the_app_secret_and_fails_with_a_wrong_one()
    {
        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, (await worker.TestConnection("local-secret")).Result);
        var wrong = await worker.TestConnection("wrong-secret");
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, wrong.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", wrong.ResponseKey);
    }

    [Fact]
    public async Task Download_information_lets_the_file_be_fetched()
    {
        var upn = WorkerFixture.CreateDrive("report.txt", "other.txt");
        var (_, objects) = await DiscoverDriveRoot(upn);
        var report = objects.Single(o => o.ObjectInformation.Name == "report.txt").ObjectInformation;

        var response = await worker.Bus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, GenerateObjectDownloadInformationRpcResponse>(
            new GenerateDownloadObjectInformationRpcEvent
            {
                TenantId = null, ObjectPath = report.Path, ObjectSize = report.Size, ObjectStorageMetadata = report.ObjectStorageMetadata,
                StorageMessage = WorkerFixture.Storage(), AccountMetadata = WorkerFixture.AccountMetadata("local-secret"), ProtocolType = StorageProtocolType.GraphSdk
            }, WorkerFixture.Options(DiscoveryEvents.RequestObjectDownloadKeyPrefix));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        var link = Assert.IsType<RestDownloadObjectInformation>(response.DownloadObjectInformation);
        Assert.Equal("content of report.txt", await WorkerFixture.GraphHttpClient().GetStringAsync(link.DownloadEndpoint));
    }

    [Fact]
    public async Task Storages_service_connection_test_passes_with_the_account_and_fails_with_a_wrong_one_or_a_group_that_does_not_exist()
    {
        async Task<Storages.TestingStorageConnectionRpcResponse> Test(string secret, string source = "{}") =>
            await worker.Bus.PublishRpc<Storages.TestingStorageConnectionEvent, Storages.TestingStorageConnectionRpcResponse>(new Storages.TestingStorageConnectionEvent
            {
                TenantId = null, StorageId = "s1", GroupId = "g1", AccountId = "a1", ProtocolType = Storages.ProtocolType.GraphSdk,
                AccountMessage = new Storages.AccountMessage { Credentials = JsonParser<AccountMessage>.Deserialize(WorkerFixture.AccountMetadata(secret))!.Credentials },
                StorageMessage = new Storages.StorageMessage
                {
                    Id = "s1", Name = "storage", StorageFunctionality = "Scan", AccountId = "a1", GroupId = "g1", Source = source,
                    StorageType = new Storages.StorageType("storage", 0, (int)Storages.ProtocolType.GraphSdk, 0), StorageStatus = new Storages.StorageStatus { StatusType = 0 }
                }
            }, Storages.StoragesEvents.GetDirectEventBusOptions("test_connection_storage_GraphSdk_queue", "storages_specific_storage", "test_connection_storage_GraphSdk"));

        Assert.Equal(RpcResponse.ResultType.Success, (await Test("local-secret")).Result);
        Assert.Equal(RpcResponse.ResultType.Error, (await Test("wrong-secret")).Result);
        var noGroup = await Test("local-secret", """{"Group":"no-such-group"}""");
        Assert.Equal((RpcResponse.ResultType.Error, "REST_API_MSG_TEST_STORAGE_FAILED"), (noGroup.Result, noGroup.ResponseKey));
    }

    [Fact]
    public async Task Graph_delta_changes_return_the_files_changed_since_the_delta_link_and_the_next_link()
    {
        var drive = WorkerFixture.CreateDrive("a.txt");
        async Task<ProcessDeltaChangesRpcResponse> Changes(string link, string secret) =>
            await worker.Bus.PublishRpc<ProcessDeltaChangesRpcEvent, ProcessDeltaChangesRpcResponse>(new ProcessDeltaChangesRpcEvent
            {
                TenantId = null, SubscriptionId = "sub1", SiteId = "site1", ListId = drive, DeltaLink = link,
                AccountCredentials = System.Text.Json.JsonDocument.Parse(WorkerFixture.AccountMetadata(secret)).RootElement.GetProperty("Credentials").GetString()!
            }, DiscoveryEvents.GetOptions(DiscoveryEvents.ProcessDeltaChanges));
        var latest = $"{Environment.GetEnvironmentVariable("GRAPH_BASE_URL")}/sites/site1/lists/{drive}/items/delta?token=latest";

        var first = await Changes(latest, "local-secret");
        await Task.Delay(50); // past the file system clock's granularity
        WorkerFixture.AddFiles(drive, "docs/b.txt");
        var next = await Changes(first.NewDeltaLink!, "local-secret");

        Assert.Empty(first.Items);
        Assert.Equal(["b.txt"], next.Items.Select(i => i.GetProperty("driveItem").GetProperty("name").GetString()));
        Assert.NotEqual(first.NewDeltaLink, next.NewDeltaLink);
        Assert.Equal(RpcResponse.ResultType.Error, (await Changes(latest, "wrong-secret")).Result);
    }
}

public sealed class OneDriveScanStoppedTests() : jalridex.mdss.discovery.Tests.ScanStoppedTests(System.Reflection.Assembly.Load("jalridex.mdss.discovery.onedrive.service"),
    "RtpDiscoveryFactory", "DiscoveryFactory", "ObjectDiscoveredHandler");
