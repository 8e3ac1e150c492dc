/*
 * Exercises the Azure Files discovery worker through the bus of a WorkerFixture that xUnit shares
 * across this class's tests. Each test creates its own share with CreateShare, publishes a request
 * or RPC, and waits with worker.WaitFor for events carrying the fresh scan id from Scan(), so
 * tests do not read each other's events. Unlike the blob tests, object paths here are relative to
 * the share, with no share prefix. The last class runs the common scan-stopped tests against this
 * service's assembly.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery.azurefiles.service.Tests;

public sealed class AzureFilesDiscoveryWorkerTests(WorkerFixture worker) : IClassFixture<WorkerFixture>
{
    /// <summary>
    /// A new Guid per call gives each test its own scan id to filter events by.
    /// </summary>
    private static ScanMessage Scan() => new()
    {
        Id = Guid.NewGuid().ToString("N"), ExecutionId = "e1", ScanType = ScanTypeMessage.Instant, ScanConfig = new ScanConfigMessage()
    };

    [Fact]
    public async Task Discovery_of_a_folder_finishes_each_file_and_starts_discovery_of_the_subfolder()
    {
        // "sub/c.txt" puts one file in a subfolder, so the root holds two files and one folder.
        var share = WorkerFixture.CreateShare("a.txt", "b.txt", "sub/c.txt");
        var scan = Scan();

        // StorageDiscoveryInformation asks for discovery of the whole storage, starting at the
        // share root; TenantId is null throughout this class.
        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null,
            ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!,
            StorageMetadata = WorkerFixture.Storage(share),
            AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
            WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AzureFilesSdk }
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        var objects = await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 2);
        // Only the two root files are finished; the subfolder shows up instead in the finished
        // event's SubFolders and as one StartDiscoveryEvent for "sub/".
        Assert.Equal(["a.txt", "b.txt"], objects.Select(o => o.ObjectInformation.Path).Order());
        Assert.All(objects, o => Assert.IsType<RestDownloadObjectInformation>(o.DownloadObjectInformation));
        var finished = Assert.Single(await worker.WaitFor<DiscoveryRequestFinishedEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Equal(["sub/"], finished.DiscoveryRequestFinishedInformation.SubFolders);
        var start = Assert.Single(await worker.WaitFor<StartDiscoveryEvent>(e => e.ScanId == scan.Id, 1));
        Assert.Equal("sub/", Assert.IsType<DirectoryDiscoveryInformation>(start.DiscoveryInformation).DirectoryDetails);
    }

    [Fact]
    public async Task Discovery_of_a_subfolder_of_the_storage_folder_reaches_its_files()
    {
        // Storage(share, "docs") makes "docs" the storage's folder, so storage discovery starts
        // there while paths still carry the folder, as "docs/sub/" shows.
        var share = WorkerFixture.CreateShare("docs/a.txt", "docs/sub/c.txt");
        var scan = Scan();
        Task Discover(DiscoveryInformation information) => worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null, ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!, StorageMetadata = WorkerFixture.Storage(share, "docs"),
            AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key), WorkflowMetadata = """{"Id":"w","Filters":{}}""", DiscoveryInformation = information
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        await Discover(new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AzureFilesSdk });
        var start = Assert.Single(await worker.WaitFor<StartDiscoveryEvent>(e => e.ScanId == scan.Id, 1));
        var subfolder = Assert.IsType<DirectoryDiscoveryInformation>(start.DiscoveryInformation);
        Assert.Equal("docs/sub/", subfolder.DirectoryDetails);

        // Feeding the returned subfolder back as a new request reaches the deeper file; the wait
        // asks for two objects because docs/a.txt from the first request has the same scan id.
        await Discover(subfolder);
        Assert.Contains("docs/sub/c.txt", (await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 2)).Select(o => o.ObjectInformation.Path));
    }

    [Fact]
    public async Task An_account_of_name_and_key_is_accepted_and_the_storage_share_decides()
    {
        var share = WorkerFixture.CreateShare();
        // Credentials here are only an account name and key; the fixture's key must validate and
        // the other key must give Error.
        async Task<RpcResponse.ResultType> Validate(string key) =>
            (await worker.Bus.PublishRpc<Storages.ValidateCredentialsEvent, Storages.ValidateCredentialsRpcResponse>(new Storages.ValidateCredentialsEvent
            {
                TenantId = null, ProtocolType = Storages.ProtocolType.AzureFilesSdk, VendorType = default,
                Credentials = JsonParser<object>.Serialize(new { AccountName = WorkerFixture.Account, AccountKey = key })!
            }, Storages.StoragesEvents.GetDirectEventBusOptions("validate_credentials_request_AzureFilesSdk_queue", "storages_specific_storage", "validate_credentials_request_AzureFilesSdk"))).Result;
        Assert.Equal(RpcResponse.ResultType.Success, await Validate(WorkerFixture.Key));
        Assert.Equal(RpcResponse.ResultType.Error, await Validate(Convert.ToBase64String(new byte[64])));

        // These credentials also carry a ShareName, while the storage source names a share of its
        // own.
        async Task<StorageValidationRpcResponse.ResultType> Test(string storageShare, string credentialsShare) =>
            (await worker.Bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(new RequestTestStorageConnectionRpcEvent
            {
                TenantId = null, TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.AzureFilesSdk),
                StorageMetadata = WorkerFixture.Storage(storageShare),
                AccountMetadata = JsonParser<object>.Serialize(new
                {
                    Id = "a1", Credentials = JsonParser<object>.Serialize(new { AccountName = WorkerFixture.Account, AccountKey = WorkerFixture.Key, ShareName = credentialsShare })
                })!
            }, WorkerFixture.Options("request_test_storage_connection_"))).Result;
        // Success with the real share in the storage and "missing" in the credentials, and failure
        // the other way round, shows the connection test uses the storage's share and not the
        // credentials' ShareName.
        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, await Test(share, "missing"));
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, await Test("missing", share));
    }

    [Fact]
    public async Task Connection_test_passes_with_the_account_key_and_fails_with_a_wrong_one()
    {
        var share = WorkerFixture.CreateShare();

        Assert.Equal(StorageValidationRpcResponse.ResultType.Success, (await worker.TestConnection(share, WorkerFixture.Key)).Result);
        var wrong = await worker.TestConnection(share, Convert.ToBase64String(new byte[64]));
        Assert.Equal(StorageValidationRpcResponse.ResultType.FailedToTestStorage, wrong.Result);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED", wrong.ResponseKey);
    }

    [Fact]
    public async Task Download_information_lets_the_file_be_fetched()
    {
        var share = WorkerFixture.CreateShare("docs/report.txt");

        // ObjectPath is relative to the share, matching the paths discovery reports in this class.
        var response = await worker.Bus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, GenerateObjectDownloadInformationRpcResponse>(
            new GenerateDownloadObjectInformationRpcEvent
            {
                TenantId = null, ObjectPath = "docs/report.txt", ObjectSize = 22, ObjectStorageMetadata = "{}",
                StorageMessage = WorkerFixture.Storage(share), AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
                ProtocolType = StorageProtocolType.AzureFilesSdk
            }, WorkerFixture.Options(DiscoveryEvents.RequestObjectDownloadKeyPrefix));

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        var link = Assert.IsType<RestDownloadObjectInformation>(response.DownloadObjectInformation);
        Assert.Equal(22, link.Length);
        // Read with a bare HttpClient, so the URL alone must grant access to the file.
        Assert.Equal("content of docs/report.txt", await new HttpClient().GetStringAsync(link.DownloadEndpoint));
    }

    [Fact]
    public async Task Storages_service_connection_test_passes_with_the_account_and_fails_with_a_wrong_one()
    {
        var bucket = WorkerFixture.CreateShare();
        // The storages-service form of the connection test: the share sits in the storage's Source
        // with an empty FolderLocation, and the key comes only from the account message.
        async Task<Storages.TestingStorageConnectionRpcResponse> Test(string key) =>
            await worker.Bus.PublishRpc<Storages.TestingStorageConnectionEvent, Storages.TestingStorageConnectionRpcResponse>(new Storages.TestingStorageConnectionEvent
            {
                TenantId = null, StorageId = "s1", GroupId = "g1", AccountId = "a1", ProtocolType = Storages.ProtocolType.AzureFilesSdk,
                AccountMessage = new Storages.AccountMessage { Credentials = JsonParser<object>.Serialize(new { AccountName = WorkerFixture.Account, AccountKey = key })! },
                StorageMessage = new Storages.StorageMessage
                {
                    Id = "s1", Name = "storage", StorageFunctionality = "Scan", AccountId = "a1", GroupId = "g1",
                    Source = JsonParser<object>.Serialize(new { ShareName = bucket, FolderLocation = "" })!,
                    StorageType = new Storages.StorageType("storage", 0, (int)Storages.ProtocolType.AzureFilesSdk, 0), StorageStatus = new Storages.StorageStatus { StatusType = 0 }
                }
            }, Storages.StoragesEvents.GetDirectEventBusOptions("test_connection_storage_AzureFilesSdk_queue", "storages_specific_storage", "test_connection_storage_AzureFilesSdk"));

        var passed = await Test(WorkerFixture.Key);
        Assert.Equal(RpcResponse.ResultType.Success, passed.Result);
        // On success the reply carries the tested storage message back, identified by "s1".
        Assert.Equal("s1", passed.StorageMessage!.Id);
        Assert.Equal(RpcResponse.ResultType.Error, (await Test(Convert.ToBase64String(new byte[64]))).Result);
    }

    [Fact]
    public async Task Real_time_polling_finishes_only_files_changed_since_the_start_and_past_the_cooldown()
    {
        var share = WorkerFixture.CreateShare("old.txt", "new.txt", "fresh.txt");
        // The share's files live under SharesRoot on disk, so setting write times here changes
        // what the worker sees: old.txt three hours back, new.txt one hour back, fresh.txt left at
        // its creation time.
        File.SetLastWriteTimeUtc(Path.Combine(WorkerFixture.SharesRoot, share, "old.txt"), DateTime.UtcNow.AddHours(-3));
        File.SetLastWriteTimeUtc(Path.Combine(WorkerFixture.SharesRoot, share, "new.txt"), DateTime.UtcNow.AddHours(-1));
        var scan = Scan();
        scan.ScanType = ScanTypeMessage.RealTime;
        // A start date two hours back falls between old.txt and new.txt, so old.txt predates the
        // scan, while fresh.txt, written just now, is the file the test name places within the
        // cooldown.
        scan.ScanConfig = new ScanConfigMessage
        {
            RealTimeScanConfig = new RealTimeScanConfigMessage { StartDate = DateTime.UtcNow.AddHours(-2), HandlingType = RealTimeHandlingTypeMessage.Polling }
        };

        await worker.Bus.Publish(new RequestDiscoveryEvent
        {
            TenantId = null,
            ScanMetadata = JsonParser<ScanMessage>.Serialize(scan)!,
            StorageMetadata = WorkerFixture.Storage(share),
            AccountMetadata = WorkerFixture.AccountMetadata(WorkerFixture.Key),
            WorkflowMetadata = """{"Id":"w","Filters":{}}""",
            DiscoveryInformation = new StorageDiscoveryInformation { StorageProtocolType = StorageProtocolType.AzureFilesSdk }
        }, WorkerFixture.Options(DiscoveryEvents.RequestDiscoveryRoutingKeyPrefix));

        await worker.WaitFor<ObjectDiscoveryFinishedEvent>(e => e.ScanId == scan.Id, 1);
        // Waiting for the finished event as well lets the worker report the end of this request
        // before the check below.
        Assert.Single(await worker.WaitFor<DiscoveryRequestFinishedEvent>(e => e.ScanId == scan.Id, 1));
        // Reads every published finished object of this scan, not only WaitFor's result, so any
        // extra file fails the test; new.txt must be the only one.
        Assert.Equal(["new.txt"], worker.Published.OfType<ObjectDiscoveryFinishedEvent>().Where(e => e.ScanId == scan.Id).Select(o => o.ObjectInformation.Path));
    }
}

/// <summary>
/// Reuses the shared scan-stopped tests, passing this service's assembly loaded by name.
/// </summary>
public sealed class AzureFilesScanStoppedTests() : jalridex.mdss.discovery.Tests.ScanStoppedTests(System.Reflection.Assembly.Load("jalridex.mdss.discovery.azurefiles.service"));
