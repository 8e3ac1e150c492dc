/*
 * Runs the discovery service end to end against live local servers. StartProgram launches
 * MongoServer.Program.Main on a free port, points MONGO_URL at it, waits for a ping and then
 * starts the service's own Program.Main; the Lazy Mongo field makes this happen once per process.
 * Each test seeds a storage and a Scan through the providers and publishes a gateway event on the
 * EventBus. It then polls either the Scan record (WaitForScan) or the FileDiscovered messages that
 * InitializeAsync's consumer collects (WaitForDiscovered). All tests share one running service and
 * one exchange, so each test filters the collected messages by its own uniquely named bucket or
 * container.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Xunit;

namespace jalridex.mdcs.discovery.service.Tests;

/// <summary>
/// Starts the program's own Main against an in-process MongoDB stand-in, the local RabbitMQ, moto S3 and azurite
/// (.ci/servers.sh, .ci/env.sh), and drives it with the events the gateway sends.
/// </summary>
public sealed class DiscoveryServiceTests : IAsyncLifetime
{
    /// <summary>
    /// The same URL goes into the seeded storage credentials, so the service lists the same buckets
    /// that the seeding client created.
    /// </summary>
    private const string MotoUrl = "http://127.0.0.1:5000";
    private const string CorePoolId = "65f0a0a0a0a0a0a0a0a0a0a1";
    /// <summary>
    /// Upper bound for each polling loop. When the condition is still false at the deadline, the
    /// loop returns the last value rather than hanging, and the following assertion fails.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Lazy, so the servers start at most once per process, even though xunit creates a new class
    /// instance for every test. InitializeAsync and the helpers reach the database only through
    /// Mongo.Value.
    /// </summary>
    private static readonly Lazy<MongoDatabase> Mongo = new(StartProgram);

    /// <summary>
    /// Each test instance opens its own bus to RABBITMQ_HOST, falling back to localhost, and
    /// disposes it in DisposeAsync.
    /// </summary>
    private readonly EventBus _bus = new EventBusFactory().CreateEventBus(10, Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost", 5672);
    /// <summary>
    /// Parsed bodies of every FileDiscovered message this instance receives. It is concurrent
    /// because the consumer callback fills it while test code reads it.
    /// </summary>
    private readonly ConcurrentQueue<JObject> _discovered = new();
    /// <summary>
    /// Assigned in InitializeAsync; null! only suppresses the nullable warning until then.
    /// </summary>
    private IConnection _connection = null!;

    /// <summary>
    /// Starts the database server and the service under test, then returns a MongoDatabase
    /// connected to that server.
    /// </summary>
    private static MongoDatabase StartProgram()
    {
        // Binding to port 0 lets the OS choose a free port; the listener is stopped right away so
        // the Mongo server can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Main runs on a pool thread and is never awaited; the chosen port is its only argument.
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        // Set before the MongoDatabase below is created and before the service starts.
        Environment.SetEnvironmentVariable("MONGO_URL", $"mongodb://127.0.0.1:{port}");
        // The pass-phrase is filled in only when the environment has none, so a value set by CI
        // wins. Encrypting the seeded secrets depends on it.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "discovery-tests");
        var database = new MongoDatabase();
        // Pings up to 50 times, 100 ms apart (about 5 seconds). If Ping never returns true, the
        // loop ends silently and later calls fail instead.
        for (var i = 0; i < 50 && !database.Ping().GetAwaiter().GetResult(); i++) Thread.Sleep(100);

        // The service's Main is also left unawaited; the fixed 5-second sleep gives it time to
        // start before any test publishes.
        _ = Task.Run(Program.Main);
        Thread.Sleep(TimeSpan.FromSeconds(5));
        return database;
    }

    /// <summary>
    /// Runs before every test. It forces the shared startup, then subscribes a queue of its own to
    /// FileDiscovered so the test can see what the service publishes.
    /// </summary>
    public async Task InitializeAsync()
    {
        _ = Mongo.Value;
        // A queue of this test's own on the exchange the discovery publishes to, so the load balancer's queue is untouched.
        _connection = await new ConnectionFactory { HostName = Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost" }.CreateConnectionAsync();
        var channel = await _connection.CreateChannelAsync();
        // Events.FileDiscovered: exchange discovery_load_balancer, routing key file_discovered.
        await channel.ExchangeDeclareAsync("discovery_load_balancer", "direct", durable: true);
        // QueueDeclareAsync with no arguments creates a server-named, exclusive, auto-delete
        // queue, which goes away when _connection closes.
        var queue = (await channel.QueueDeclareAsync()).QueueName;
        // A direct exchange delivers a copy to every queue bound with the routing key. This queue
        // therefore sees every FileDiscovered message, including those caused by other tests.
        await channel.QueueBindAsync(queue, "discovery_load_balancer", "file_discovered");
        var consumer = new AsyncEventingBasicConsumer(channel);
        consumer.ReceivedAsync += (_, e) =>
        {
            _discovered.Enqueue(JObject.Parse(Encoding.UTF8.GetString(e.Body.Span)));
            return Task.CompletedTask;
        };
        // Auto-acknowledge is on, so the callback never has to ack.
        await channel.BasicConsumeAsync(queue, true, consumer);
    }

    public async Task DisposeAsync()
    {
        // Closing the connection also closes its channel and drops the exclusive queue.
        await _connection.CloseAsync();
        _bus.Dispose();
    }

    /// <summary>
    /// Convenience overload that seeds an Instant scan.
    /// </summary>
    private static async Task<(AmazonS3Storage, Scan)> SeedS3Storage(params string[] keys) => await SeedS3Storage(ScanType.Instant, keys);

    /// <summary>
    /// Creates a fresh bucket and uploads each key with the body "content of " plus the key. It
    /// then stores an AmazonS3Storage limited to the docs/ folder, with event-based new-files
    /// handling, and a Scan for that storage. storage.Id is read only after AddStorage has run.
    /// </summary>
    private static async Task<(AmazonS3Storage, Scan)> SeedS3Storage(ScanType scanType, params string[] keys)
    {
        // "b" followed by a 32-hex-digit GUID gives a unique bucket name that starts with a
        // letter.
        var bucket = $"b{Guid.NewGuid():N}";
        using var s3 = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = MotoUrl, ForcePathStyle = true });
        await s3.PutBucketAsync(bucket);
        foreach (var key in keys) await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = "content of " + key });

        // The secret key is stored encrypted with ManagedAes, which uses the pass-phrase from
        // StartProgram.
        var storage = new AmazonS3Storage
        {
            Name = bucket,
            Source = new AmazonS3Source { BucketName = bucket, FolderLocation = "docs/" },
            StorageCredentials = new AmazonS3Credentials
            {
                AccessKeyId = "testing", ServiceUrl = MotoUrl, RegionEndpoint = "us-east-1",
                SecretAccessKey = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("testing")
            },
            ScanConfig = new ScanConfig
            {
                CorePoolId = CorePoolId,
                NewFilesScanConfig = new NewFilesScanConfig { IsEnabled = true, HandlingType = NewFilesHandlingType.EventBased }
            }
        };
        await new StorageProvider(Mongo.Value).AddStorage(storage);
        var scan = new Scan { StorageId = storage.Id, ScanType = scanType, StartTime = DateTime.UtcNow };
        await new ScanProvider(Mongo.Value).Add(scan);
        return (storage, scan);
    }

    /// <summary>
    /// Re-reads the Scan every 200 ms until the condition holds or Wait passes, and returns the
    /// last read either way.
    /// </summary>
    private static async Task<Scan> WaitForScan(string scanId, Func<Scan, bool> condition)
    {
        var scans = new ScanProvider(Mongo.Value);
        var deadline = DateTime.UtcNow + Wait;
        Scan scan;
        while (!condition(scan = await scans.GetById(scanId)) && DateTime.UtcNow < deadline) await Task.Delay(200);
        return scan;
    }

    [Fact]
    public async Task StartDiscovery_RecordsEachObjectOfTheBucketFolder_AndPublishesFileDiscovered()
    {
        // other/c.txt lies outside the storage's docs/ folder, so it must not be discovered.
        var (storage, scan) = await SeedS3Storage("docs/a.txt", "docs/sub/b.txt", "other/c.txt");

        // Events.GetOptions supplies the exchange and routing key for StartDiscovery.
        await _bus.Publish(new StartDiscoveryEvent { ScanId = scan.Id }, Events.GetOptions(Events.StartDiscovery));

        Assert.Equal(DiscoveryState.Completed, (await WaitForScan(scan.Id, s => s.DiscoveryState == DiscoveryState.Completed)).DiscoveryState);
        // Filtering by this test's unique bucket drops messages that other tests caused.
        var events = _discovered.Where(e => (string?)e["FileDownloadInformation"]?["BucketName"] == storage.Source.BucketName).ToList();
        // Sorted because publish order is not fixed. The expected set includes docs/sub/b.txt, so
        // objects in nested folders are found too.
        Assert.Equal(["docs/a.txt", "docs/sub/b.txt"], events.Select(e => (string)e["FileDownloadInformation"]!["KeyName"]!).Order());
        Assert.All(events, e => Assert.Equal(CorePoolId, (string?)e["CorePoolId"]));

        // Each message's FileId must name a File record of this scan whose Path is the S3 key.
        var files = new FileProvider(Mongo.Value, new GenericProviderRetryPolicy());
        foreach (var e in events)
        {
            var file = await files.GetById((string)e["FileId"]!);
            Assert.Equal((scan.Id, (string)e["FileDownloadInformation"]!["KeyName"]!), (file.ScanId, file.Path));
        }
    }

    [Fact]
    public async Task StartDiscovery_OfAStorageWithoutAPool_EndsTheScanFailed()
    {
        var (storage, scan) = await SeedS3Storage("docs/a.txt");
        // Clearing CorePoolId after seeding means the service finds a storage with no pool.
        await new StorageProvider(Mongo.Value).Update(storage.Id, Builders<Storage>.Update.Set(s => s.ScanConfig.CorePoolId, null));

        await _bus.Publish(new StartDiscoveryEvent { ScanId = scan.Id }, Events.GetOptions(Events.StartDiscovery));

        var failed = await WaitForScan(scan.Id, s => s.DiscoveryState == DiscoveryState.Failed);
        // The failure covers both the discovery state and the scanning state.
        Assert.Equal((DiscoveryState.Failed, ScanningState.Failed), (failed.DiscoveryState, failed.ScanningState));
    }

    [Fact]
    public async Task StartDiscovery_RefusedForAMissingScan_DoesNotBlockTheNextStartOfThatScan()
    {
        // The scan is deleted before the first start so the service refuses it. The 2-second delay
        // lets that refusal finish before the same Scan, with the same Id, is added back.
        var (_, scan) = await SeedS3Storage("docs/a.txt");
        var scans = new ScanProvider(Mongo.Value);
        await scans.Delete(scan.Id);
        await _bus.Publish(new StartDiscoveryEvent { ScanId = scan.Id }, Events.GetOptions(Events.StartDiscovery));
        await Task.Delay(2000);
        await scans.Add(scan);

        // A second start of the same id must still reach Completed, which means the refused start
        // left nothing that blocks it.
        await _bus.Publish(new StartDiscoveryEvent { ScanId = scan.Id }, Events.GetOptions(Events.StartDiscovery));

        Assert.Equal(DiscoveryState.Completed, (await WaitForScan(scan.Id, s => s.DiscoveryState == DiscoveryState.Completed)).DiscoveryState);
    }

    [Fact]
    public async Task StartDiscovery_RecordsEachBlobOfTheAzureBlobContainer()
    {
        // The Graph stand-in's default app signs in to azurite (AZURE_BLOB_ENDPOINT, AZURE_BLOB_AUTHORITY_HOST).
        var credentials = new AzureBlobCredentials
        {
            StorageAccount = "devstoreaccount1", TenantId = "local-tenant", ClientId = "local-client",
            ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("local-secret")
        };
        var container = $"c{Guid.NewGuid():N}";
        // The client is built from the same credentials as the stored AzureBlobStorage, so the
        // service reaches the same container.
        var blobs = new AzureBlobClientFactory(new ManagedAesFactory()).GetBlobContainerClient(credentials, container);
        await blobs.CreateAsync();
        // Each blob's content is its own name; sub/b.txt checks that nested names are listed.
        foreach (var name in new[] { "a.txt", "sub/b.txt" }) await blobs.GetBlobClient(name).UploadAsync(BinaryData.FromString(name));
        var storage = new AzureBlobStorage
        {
            Name = container, Source = new AzureBlobSource { Container = container }, StorageCredentials = credentials,
            ScanConfig = new ScanConfig { CorePoolId = CorePoolId }
        };
        await new StorageProvider(Mongo.Value).AddStorage(storage);
        var scan = new Scan { StorageId = storage.Id, ScanType = ScanType.Instant, StartTime = DateTime.UtcNow };
        await new ScanProvider(Mongo.Value).Add(scan);

        await _bus.Publish(new StartDiscoveryEvent { ScanId = scan.Id }, Events.GetOptions(Events.StartDiscovery));

        Assert.Equal(DiscoveryState.Completed, (await WaitForScan(scan.Id, s => s.DiscoveryState == DiscoveryState.Completed)).DiscoveryState);
        var files = new FileProvider(Mongo.Value, new GenericProviderRetryPolicy());
        // Blob messages carry ContainerName in FileDownloadInformation where S3 messages carry
        // BucketName.
        var ids = _discovered.Where(e => (string?)e["FileDownloadInformation"]?["ContainerName"] == container).Select(e => (string)e["FileId"]!);
        var recorded = await Task.WhenAll(ids.Select(id => files.GetById(id)));
        // Recorded blob paths start with the container name, unlike the bare S3 keys in the bucket
        // test.
        Assert.Equal([$"{container}/a.txt", $"{container}/sub/b.txt"], recorded.Select(f => f.Path).Order());
        Assert.All(recorded, f => Assert.Equal(scan.Id, f.ScanId));
    }

    [Fact]
    public async Task DiscoveryStopped_MarksTheScansDiscoveryCancelled()
    {
        // No objects are needed here, because only the Scan record's state changes.
        var (_, scan) = await SeedS3Storage();

        await _bus.Publish(new DiscoveryStoppedEvent { ScanId = scan.Id }, Events.GetOptions(Events.DiscoveryStopped));

        Assert.Equal(DiscoveryState.Cancelled, (await WaitForScan(scan.Id, s => s.DiscoveryState == DiscoveryState.Cancelled)).DiscoveryState);
    }

    /// <summary>
    /// Polls every 200 ms until at least count messages for the bucket have arrived or Wait passes.
    /// It then returns all of them, which may be more than count.
    /// </summary>
    private async Task<List<JObject>> WaitForDiscovered(string bucket, int count)
    {
        var deadline = DateTime.UtcNow + Wait;
        List<JObject> events;
        while ((events = _discovered.Where(e => (string?)e["FileDownloadInformation"]?["BucketName"] == bucket).ToList()).Count < count
               && DateTime.UtcNow < deadline) await Task.Delay(200);
        return events;
    }

    [Fact]
    public async Task WebHookDiscoveryObject_DiscoversTheNamedObjectOnce()
    {
        // A NewFiles scan, with docs/old.txt also in the bucket, shows that only the named object
        // is discovered.
        var (storage, scan) = await SeedS3Storage(ScanType.NewFiles, "docs/new.txt", "docs/old.txt");
        // Metadata is a JSON string holding the object path and a RetryCount of 0.
        var webHook = new WebHookDiscoveryObjectEvent { ScanId = scan.Id, Metadata = "{\"ObjectPath\":\"docs/new.txt\",\"RetryCount\":0}" };

        await _bus.Publish(webHook, Events.GetOptions(Events.WebHookDiscoveryObject));
        await WaitForDiscovered(storage.Source.BucketName, 1);
        // A second notice for the same unchanged object is already known to the identity service.
        await _bus.Publish(new WebHookDiscoveryObjectEvent { ScanId = scan.Id, Metadata = webHook.Metadata }, Events.GetOptions(Events.WebHookDiscoveryObject));
        // A fixed delay gives the second event time to be handled, because a message that never
        // comes has no state to poll for.
        await Task.Delay(1500);

        // With count 1 this returns at once, so any second message that had arrived would appear
        // in the list and fail the single-element comparison.
        var events = await WaitForDiscovered(storage.Source.BucketName, 1);
        Assert.Equal(["docs/new.txt"], events.Select(e => (string)e["FileDownloadInformation"]!["KeyName"]!));
    }

    [Fact]
    public async Task StartSingleFileDiscovery_ReplacesTheKnownFileRecord()
    {
        var (storage, scan) = await SeedS3Storage("docs/one.txt");
        using var s3 = new AmazonS3Client("testing", "testing", new AmazonS3Config { ServiceURL = MotoUrl, ForcePathStyle = true });
        // The listed S3 object, including its ETag, is what the single-file event carries.
        var s3Object = (await s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = storage.Source.BucketName })).S3Objects.Single();
        var files = new FileProvider(Mongo.Value, new GenericProviderRetryPolicy());
        // A File record already known under the same path; its Id is sent as DbFileId.
        var known = new jalridex.mdcs.models.File { ScanId = scan.Id, Path = "docs/one.txt" };
        await files.AddFile(known);

        await _bus.Publish(new StartSingleFileDiscoveryEvent
        {
            ScanId = scan.Id, FileDetails = new jalridex.mdcs.amazon.AmazonS3FileDiscoveryDetails { DbFileId = known.Id, AmazonFile = s3Object }
        }, Events.GetOptions(Events.StartSingleFileDiscovery));

        var events = await WaitForDiscovered(storage.Source.BucketName, 1);
        // Exactly one message, and it reuses the known record's Id.
        Assert.Equal(known.Id, (string?)Assert.Single(events)["FileId"]);
        // The record's Hash becomes the object's ETag with the surrounding quotes removed.
        Assert.Equal(s3Object.ETag.Trim('"'), (await files.GetById(known.Id)).Hash);
    }
}
