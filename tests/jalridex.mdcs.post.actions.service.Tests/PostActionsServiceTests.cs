using System.Net;
using System.Net.Sockets;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;
using Xunit;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service.Tests;

/// <summary>
/// Starts the program's own Main against an in-process MongoDB stand-in, the local RabbitMQ and moto S3
/// (.ci/servers.sh), and drives it with the events the scanning service sends.
/// </summary>
public sealed class PostActionsServiceTests : IDisposable
{
    private const string MotoUrl = "http://127.0.0.1:5000";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private static readonly Lazy<MongoDatabase> Mongo = new(StartProgram);
    private static readonly AmazonS3Client S3 = new("testing", "testing", new AmazonS3Config { ServiceURL = MotoUrl, ForcePathStyle = true });

    private readonly EventBus _bus = new EventBusFactory().CreateEventBus(10, Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost", 5672);
    private readonly FileProvider _files = new(Mongo.Value, new GenericProviderRetryPolicy());

    private static MongoDatabase StartProgram()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        Environment.SetEnvironmentVariable("MONGO_URL", $"mongodb://127.0.0.1:{port}");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "post-actions-tests");
        var database = new MongoDatabase();
        for (var i = 0; i < 50 && !database.Ping().GetAwaiter().GetResult(); i++) Thread.Sleep(100);

        _ = Task.Run(Program.Main);
        Thread.Sleep(TimeSpan.FromSeconds(5));
        return database;
    }

    public void Dispose() => _bus.Dispose();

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

    private async Task<File> WaitForFile(string id, Func<File, bool> condition)
    {
        var deadline = DateTime.UtcNow + Wait;
        File file;
        while (!condition(file = await _files.GetById(id)) && DateTime.UtcNow < deadline) await Task.Delay(200);
        return file;
    }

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

        var file = await WaitForFile(blocked.Id, f => f.ProcessingState == ProcessingState.Available);
        Assert.True(file.Remediation.IsMoved);
        Assert.Empty(await Keys(source));
        Assert.Equal(["eicar.com"], await Keys(quarantine));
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

        await _bus.Publish(new FileScannedEvent { FileId = file.Id, ProcessingResult = "No Threat Detected" }, Events.GetOptions(Events.FileScanned));

        await WaitForFile(file.Id, f => f.ProcessingState == ProcessingState.Available);
        var tags = (await S3.GetObjectTaggingAsync(new GetObjectTaggingRequest { BucketName = storage.Source.BucketName, Key = "tagged.txt" })).Tagging;
        Assert.Equal([("scan-id", file.Id), ("verdict", "No Threat Detected")], tags.Select(t => (t.Key, t.Value)).OrderBy(t => t.Key));
    }
}
