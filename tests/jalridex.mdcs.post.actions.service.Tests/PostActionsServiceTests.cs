/*
 * Drives the post-actions program with the events the scanning service sends, against MongoServer,
 * the local RabbitMQ, an S3 endpoint, a samba share and the ScanEngine program. StartProgram runs
 * once per process, on first access to Mongo. It starts MongoServer and ScanEngine, sets the
 * environment, waits for a ping, starts Program.Main and sleeps five seconds. Each test creates
 * fresh buckets, storages and files, publishes an event, polls the file record until it reaches
 * the awaited state, then checks the storage contents. Workers run as child processes to test
 * their shutdown on SIGTERM and on the discovery shutdown event.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;
using RabbitMQ.Client;
using Xunit;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service.Tests;

/// <summary>
/// Starts the program's own Main against an in-process MongoDB stand-in, the local RabbitMQ and moto S3
/// (.ci/servers.sh), and drives it with the events the scanning service sends. The engine stand-in runs in-process too;
/// the older workers' own builds run as processes of their own for the shutdown cases.
/// </summary>
public sealed class PostActionsServiceTests : IDisposable
{
    /// <summary>
    /// Used both by the test's S3 client and as the ServiceUrl stored in each storage's
    /// credentials, so the program reaches the same endpoint.
    /// </summary>
    private const string MotoUrl = "http://127.0.0.1:5000";
    /// <summary>
    /// Joined from two literals; used as uploaded content for the sanitizing and SMB tests.
    /// </summary>
    private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
    /// <summary>
    /// Port chosen at type initialisation; StartProgram passes the same port to ScanEngine by
    /// parsing this URL.
    /// </summary>
    private static readonly string EngineUrl = $"http://localhost:{FreePort()}/";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Any test instance starts everything, because the _files field initialiser reads Mongo.Value;
    /// the Lazy makes that happen once.
    /// </summary>
    private static readonly Lazy<MongoDatabase> Mongo = new(StartProgram);
    /// <summary>
    /// ForcePathStyle puts the bucket name in the URL path, so the local endpoint is reached for
    /// every bucket.
    /// </summary>
    private static readonly AmazonS3Client S3 = new("testing", "testing", new AmazonS3Config { ServiceURL = MotoUrl, ForcePathStyle = true });

    /// <summary>
    /// Each test instance gets its own bus; Dispose disposes it.
    /// </summary>
    private readonly EventBus _bus = new EventBusFactory().CreateEventBus(10, Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost", 5672);
    private readonly FileProvider _files = new(Mongo.Value, new GenericProviderRetryPolicy());

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static MongoDatabase StartProgram()
    {
        var port = FreePort();
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        _ = Task.Run(() => ScanEngine.Program.Main([new Uri(EngineUrl).Port.ToString()]));
        Environment.SetEnvironmentVariable("MONGO_URL", $"mongodb://127.0.0.1:{port}");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "post-actions-tests");
        var database = new MongoDatabase();
        // Blocks because the Lazy factory is synchronous: up to 50 pings 100 ms apart, then it
        // continues regardless.
        for (var i = 0; i < 50 && !database.Ping().GetAwaiter().GetResult(); i++) Thread.Sleep(100);

        // Runs the program on a pool thread without awaiting it; it keeps running for the rest of
        // the process.
        _ = Task.Run(Program.Main);
        // A fixed five-second wait for the program to subscribe; nothing checks that it has.
        Thread.Sleep(TimeSpan.FromSeconds(5));
        return database;
    }

    /// <summary>
    /// Processes started by this test instance; Dispose kills any still running, with their child
    /// processes.
    /// </summary>
    private readonly List<Process> _workers = [];

    public void Dispose()
    {
        foreach (var worker in _workers)
        {
            if (!worker.HasExited) worker.Kill(true);
            worker.Dispose();
        }
        _bus.Dispose();
    }

    /// <summary>
    /// Creates a bucket named "b" plus 32 hex digits and stores a storage for it, with the secret
    /// key encrypted by ManagedAes. The optional callback edits ScanConfig before the storage is
    /// saved.
    /// </summary>
    private static async Task<AmazonS3Storage> NewS3Storage(Action<ScanConfig>? configure = null)
    {
        var bucket = $"b{Guid.NewGuid():N}";
        await S3.PutBucketAsync(bucket);
        var storage = new AmazonS3Storage
        {
            Name = bucket,
            Source = new AmazonS3Source { BucketName = bucket, FolderLocation = "" },
            StorageCredentials = new AmazonS3Credentials
            {
                AccessKeyId = "testing", ServiceUrl = MotoUrl, RegionEndpoint = "us-east-1",
                SecretAccessKey = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("testing")
            }
        };
        configure?.Invoke(storage.ScanConfig);
        await new StorageProvider(Mongo.Value).AddStorage(storage);
        return storage;
    }

    /// <summary>
    /// Uploads the object, adds a scan and a file record with the given process result.
    /// ParentFolderPath comes from the key: "in/eicar.com" gives "in", and "clean.txt" gives "".
    /// </summary>
    private async Task<File> NewScannedFile(AmazonS3Storage storage, string key, string processResult)
    {
        await S3.PutObjectAsync(new PutObjectRequest { BucketName = storage.Source.BucketName, Key = key, ContentBody = "content of " + key });
        var scan = new Scan { StorageId = storage.Id, ScanType = ScanType.Instant, StartTime = DateTime.UtcNow };
        await new ScanProvider(Mongo.Value).Add(scan);
        var file = new File
        {
            ScanId = scan.Id, Name = Path.GetFileName(key), Path = key, FileOwner = FileOwner.AmazonFileOwner(),
            FileSource = new AmazonS3FileSource { ParentFolderPath = Path.GetDirectoryName(key) },
            ScanResult = new CoreScanResult { ProcessInfo = new ProcessInfo { Result = processResult } }
        };
        await _files.AddFile(file);
        return file;
    }

    /// <summary>
    /// Reads the file every 200 ms until the condition holds or Wait passes. It returns the last
    /// read either way, so the caller's asserts show the actual state.
    /// </summary>
    private async Task<File> WaitForFile(string id, Func<File, bool> condition)
    {
        var deadline = DateTime.UtcNow + Wait;
        File file;
        while (!condition(file = await _files.GetById(id)) && DateTime.UtcNow < deadline) await Task.Delay(200);
        return file;
    }

    /// <summary>
    /// Lists only the first page of keys; a null S3Objects is turned into an empty list.
    /// </summary>
    private static async Task<List<string>> Keys(AmazonS3Storage storage) =>
        (await S3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = storage.Source.BucketName })).S3Objects?.Select(o => o.Key).ToList() ?? [];

    [Fact]
    public async Task FileScanned_MovesABlockedFileToTheQuarantineStorage()
    {
        var quarantine = await NewS3Storage();
        var source = await NewS3Storage(config =>
        {
            var remediation = config.PostActionsScanConfig.MoveDeleteRemediationConfig;
            remediation.BlockingStrategy = FileBlockingStrategy.Strict;
            remediation.BlockedFileRemediationConfig.IsEnabled = true;
            remediation.BlockedFileRemediationConfig.BlockedFileHandlingType = MoveDeleteRemediationHandlingType.Move;
            remediation.BlockedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig { StorageId = quarantine.Id };
        });
        var blocked = await NewScannedFile(source, "in/eicar.com", CoreScanResultConstants.BlockedProcessInfoResult);

        await _bus.Publish(new FileScannedEvent { FileId = blocked.Id }, Events.GetOptions(Events.FileScanned));

        // Available is awaited as the end of post-processing; the moved object then appears at the
        // quarantine bucket's root under its file name only.
        var file = await WaitForFile(blocked.Id, f => f.ProcessingState == ProcessingState.Available);
        Assert.True(file.Remediation.IsMoved);
        Assert.Empty(await Keys(source));
        Assert.Equal(["eicar.com"], await Keys(quarantine));
    }

    [Fact]
    public async Task FileScanned_MovesABlockedSmbFileIntoTheFolderOfAServerShareFolderPath()
    {
        // Share paths in the form 006 stores them, on the samba share of .ci/servers.sh.
        static SmbCompatibleStorage Smb(string folder) => new()
        {
            Name = folder,
            Source = new SmbSource { SharePath = $@"\\127.0.0.1\mdss\{folder}" },
            StorageCredentials = new SmbCredentials
            {
                Server = "127.0.0.1", User = "root", Password = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("mdss")
            }
        };
        // Each share folder is named from a GUID so runs do not collide on the shared samba share.
        var quarantine = Smb($"q{Guid.NewGuid():N}");
        var source = Smb($"s{Guid.NewGuid():N}");
        // The quarantine is added before its Id is written into the source's remediation config.
        await new StorageProvider(Mongo.Value).AddStorage(quarantine);
        var remediation = source.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig;
        remediation.BlockingStrategy = FileBlockingStrategy.Strict;
        remediation.BlockedFileRemediationConfig.IsEnabled = true;
        remediation.BlockedFileRemediationConfig.BlockedFileHandlingType = MoveDeleteRemediationHandlingType.Move;
        remediation.BlockedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig { StorageId = quarantine.Id };
        await new StorageProvider(Mongo.Value).AddStorage(source);
        var smb = new jalridex.mdcs.smb.client.SmbClientFactory(new ManagedAesFactory(), new FileApi(), new jalridex.mdcs.smb.client.SmbApiRetryPolicyFactory());
        // The path is relative to the share root, so the file lands in the folder named after the
        // source storage.
        await smb.CreateSmbFileClient(source).UploadFile($@"{source.Name}\eicar.com", new MemoryStream(Encoding.UTF8.GetBytes(Eicar)));
        var scan = new Scan { StorageId = source.Id, ScanType = ScanType.Instant, StartTime = DateTime.UtcNow };
        await new ScanProvider(Mongo.Value).Add(scan);
        var blocked = new File
        {
            ScanId = scan.Id, Name = "eicar.com", Path = $@"{source.Name}\eicar.com", FileOwner = FileOwner.SmbFileOwner(), FileSource = new SmbFileSource(),
            ScanResult = new CoreScanResult { ProcessInfo = new ProcessInfo { Result = CoreScanResultConstants.BlockedProcessInfoResult } }
        };
        await _files.AddFile(blocked);

        await _bus.Publish(new FileScannedEvent { FileId = blocked.Id }, Events.GetOptions(Events.FileScanned));

        Assert.True((await WaitForFile(blocked.Id, f => f.ProcessingState == ProcessingState.Available)).Remediation.IsMoved);
        var files = smb.CreateSmbFileClient(quarantine);
        // The quarantined copy must be as long as the uploaded content; it is deleted afterwards
        // to keep the share empty.
        Assert.Equal(Eicar.Length, (await files.GetFile($@"{quarantine.Name}\eicar.com")).Size);
        await files.DeleteFile($@"{quarantine.Name}\eicar.com");
        // GetFile throwing SmbException shows the blocked file is gone from the source.
        await Assert.ThrowsAsync<jalridex.mdcs.smb.client.SmbException>(() => smb.CreateSmbFileClient(source).GetFile(blocked.Path));
    }

    [Fact]
    public async Task FileScanned_LeavesAnAllowedFileInPlace()
    {
        var quarantine = await NewS3Storage();
        var source = await NewS3Storage(config =>
        {
            var remediation = config.PostActionsScanConfig.MoveDeleteRemediationConfig;
            remediation.BlockingStrategy = FileBlockingStrategy.Strict;
            remediation.BlockedFileRemediationConfig.IsEnabled = true;
            // No handling type is set here; the file is allowed, so nothing may move regardless.
            remediation.BlockedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig { StorageId = quarantine.Id };
        });
        var allowed = await NewScannedFile(source, "clean.txt", CoreScanResultConstants.AllowedProcessInfoResult);

        await _bus.Publish(new FileScannedEvent { FileId = allowed.Id }, Events.GetOptions(Events.FileScanned));

        var file = await WaitForFile(allowed.Id, f => f.ProcessingState == ProcessingState.Available);
        Assert.Equal(ProcessingState.Available, file.ProcessingState);
        Assert.False(file.Remediation.IsMoved);
        Assert.Equal(["clean.txt"], await Keys(source));
    }

    [Fact]
    public async Task FailedToScanFile_MarksTheFileFailed()
    {
        var storage = await NewS3Storage();
        // An empty process result; only the FailedToScanFile event should set the state.
        var file = await NewScannedFile(storage, "broken.bin", "");

        await _bus.Publish(new FailedToScanFileEvent { FileId = file.Id }, Events.GetOptions(Events.FailedToScanFile));

        Assert.Equal(ProcessingState.Failed, (await WaitForFile(file.Id, f => f.ProcessingState == ProcessingState.Failed)).ProcessingState);
    }

    [Fact]
    public async Task FileScanned_TagsTheS3ObjectWithTheScanResult()
    {
        var storage = await NewS3Storage(config => config.PostActionsScanConfig.FileTaggingConfig = new FileTaggingConfig
        {
            IsTaggingPostActionEnabled = true,
            FileTags =
            [
                new FileTag { FileTagType = FileTagType.MetaDefenderResult, FileTagKey = new FileTagKey { CustomName = "verdict" } },
                new FileTag { FileTagType = FileTagType.MetaDefenderFileId, FileTagKey = new FileTagKey { CustomName = "scan-id" } }
            ]
        });
        var file = await NewScannedFile(storage, "tagged.txt", CoreScanResultConstants.AllowedProcessInfoResult);

        // The verdict tag must carry this ProcessingResult, and the scan-id tag the file's Id.
        await _bus.Publish(new FileScannedEvent { FileId = file.Id, ProcessingResult = "No Threat Detected" }, Events.GetOptions(Events.FileScanned));

        await WaitForFile(file.Id, f => f.ProcessingState == ProcessingState.Available);
        var tags = (await S3.GetObjectTaggingAsync(new GetObjectTaggingRequest { BucketName = storage.Source.BucketName, Key = "tagged.txt" })).Tagging;
        // Sorted by key so the comparison is order-free: "scan-id" comes before "verdict".
        Assert.Equal([("scan-id", file.Id), ("verdict", "No Threat Detected")], tags.Select(t => (t.Key, t.Value)).OrderBy(t => t.Key));
    }

    [Fact]
    public async Task FileScanned_WithDeepCdr_UploadsTheEnginesSanitizedCopy()
    {
        var storage = await NewS3Storage(config => config.PostActionsScanConfig.DeepCdrConfig = new DeepCdrConfig
        {
            IsDeepCdrPostActionEnabled = true, DeepCdrOriginalFileHandlingType = DeepCdrOriginalFileHandlingType.Keep
        });
        var file = await NewScannedFile(storage, "report.txt", CoreScanResultConstants.BlockedProcessInfoResult);
        // Records where the converted file goes, matching CdrConvertedDestination in the event.
        await _files.Update(file.Id, MongoDB.Driver.Builders<File>.Update.Set(f => f.ScanResult.ProcessInfo.PostProcessing,
            new PostProcessing { ConvertedDestination = "report.txt" }));
        var core = new MetaDefenderCore { Url = EngineUrl };
        await new MetaDefenderCoreProvider(Mongo.Value).Add(core);
        using var http = new HttpClient();
        // Uploads to the engine's file endpoint and reads data_id from the JSON reply. That id and
        // the core's Id in the event tell the service which processed copy to fetch.
        var upload = await http.PostAsync(EngineUrl + "file", new StringContent("before " + Eicar + " after"));
        var dataId = (string)Newtonsoft.Json.Linq.JObject.Parse(await upload.Content.ReadAsStringAsync())["data_id"]!;

        await _bus.Publish(new FileScannedEvent { FileId = file.Id, ScanDataId = dataId, CdrConvertedDestination = "report.txt", MetaDefenderCoreId = core.Id },
            Events.GetOptions(Events.FileScanned));

        await WaitForFile(file.Id, f => f.Remediation?.DeepCdr?.IsSanitized == true);
        using var sanitized = await S3.GetObjectAsync(storage.Source.BucketName, "report.txt");
        // The expected text is the upload with the Eicar constant removed and both surrounding
        // spaces kept.
        Assert.Equal("before  after", await new StreamReader(sanitized.ResponseStream).ReadToEndAsync());
    }

    /// <summary>Runs the build of an older worker's project as a process of its own, with this process's settings.</summary>
    private Process StartWorker(string folder, string assembly)
    {
        // Walks up from the test output folder to the one holding Security.slnx. The dll path
        // reuses the output's last two folder names, so .../bin/Debug/net9.0 gives
        // folder/bin/Debug/net9.0.
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        var root = output;
        while (!System.IO.File.Exists(Path.Combine(root.FullName, "Security.slnx"))) root = root.Parent!;
        var dll = Path.Combine(root.FullName, folder, "bin", output.Parent!.Name, output.Name, assembly + ".dll");
        var worker = Process.Start(new ProcessStartInfo("dotnet", [dll])
            { WorkingDirectory = Path.GetDirectoryName(dll)!, RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Empty handlers plus BeginOutputReadLine and BeginErrorReadLine drain the redirected
        // streams, so the child never blocks on a full pipe.
        worker.OutputDataReceived += (_, _) => { };
        worker.ErrorDataReceived += (_, _) => { };
        worker.BeginOutputReadLine();
        worker.BeginErrorReadLine();
        _workers.Add(worker);
        return worker;
    }

    private static async Task StopWorker(Process worker)
    {
        // Sends one SIGTERM through the kill command, then waits up to 30 s. WaitAsync throws
        // TimeoutException if the process has not exited, and the finally block still kills it
        // along with its children.
        if (!worker.HasExited) await Process.Start("kill", ["-TERM", worker.Id.ToString()])!.WaitForExitAsync();
        try
        {
            await worker.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            if (!worker.HasExited) worker.Kill(true);
        }
    }

    [Theory]
    [InlineData("008_jalridexmdcsdiscoveryservice", "jalridex.mdcs.discovery.service")]
    [InlineData("015_jalridexmdcsloadbalancerservice", "jalridex.mdcs.load.balancer.service")]
    [InlineData("019_jalridexmdcspostactionsservice", "jalridex.mdcs.post.actions.service")]
    public async Task OlderWorker_ExitsOnOneSigterm(string folder, string assembly)
    {
        // Forces StartProgram so MongoDB and the environment variables exist before the child
        // process starts and inherits them.
        _ = Mongo.Value;
        var worker = StartWorker(folder, assembly);
        // Ten seconds of running shows the worker did not exit on its own before the signal.
        await Task.Delay(TimeSpan.FromSeconds(10));
        Assert.False(worker.HasExited);

        await StopWorker(worker);

        Assert.True(worker.HasExited);
    }

    [Fact]
    public async Task ShutDownDiscoveryService_StopsTheDiscoveryServiceAlone_AndIsNotDeliveredAgain()
    {
        // This process runs the post-actions service: a discovery shutdown that reached it would end the test run.
        _ = Mongo.Value;
        var discovery = StartWorker("008_jalridexmdcsdiscoveryservice", "jalridex.mdcs.discovery.service");
        // Waits for the worker to consume the queue before publishing, so the event reaches it.
        await WaitForConsumer("shutdown_discovery_service_queue");

        await _bus.Publish(new ShutDownDiscoveryServiceEvent(), Events.GetOptions(Events.ShutDownDiscoveryService));

        // The worker must exit within Wait once the event arrives.
        await discovery.WaitForExitAsync().WaitAsync(Wait);
        // A second worker on the same queue must still be running 3 s after it starts consuming; a
        // redelivered shutdown would have stopped it.
        var next = StartWorker("008_jalridexmdcsdiscoveryservice", "jalridex.mdcs.discovery.service");
        await WaitForConsumer("shutdown_discovery_service_queue");
        await Task.Delay(TimeSpan.FromSeconds(3));
        Assert.False(next.HasExited);
        await StopWorker(next);
    }

    /// <summary>
    /// Polls a passive declare every 500 ms for up to 60 s and returns silently if no consumer
    /// appears. A missing queue throws OperationInterruptedException and closes the channel, which
    /// is why each attempt opens a new one.
    /// </summary>
    private static async Task WaitForConsumer(string queue)
    {
        await using var connection = await new ConnectionFactory { HostName = Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost" }.CreateConnectionAsync();
        var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(60);
        while (DateTime.UtcNow < deadline)
        {
            await using var channel = await connection.CreateChannelAsync();
            try
            {
                if ((await channel.QueueDeclarePassiveAsync(queue)).ConsumerCount > 0) return;
            }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException)
            {
            }

            await Task.Delay(500);
        }
    }
}
