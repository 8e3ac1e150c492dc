using System.Collections.Concurrent;
using System.Diagnostics;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.discovery.alibabacloud.service.Tests;

/// <summary>
/// Starts the Alibaba Cloud discovery worker (its own Program and registrations, on its own RabbitMQ virtual host) against the local servers
/// (.ci/servers.sh: RabbitMQ, Redis) and the OSS SDK replacement over .local/oss (ALIBABA_OSS_ROOT), and
/// collects what it publishes. Each test gets its own bucket.
/// </summary>
public sealed class WorkerFixture : IAsyncLifetime
{
    private const string Protocol = nameof(StorageProtocolType.AlibabaCloudSdk);
    private static readonly EventBusFactory Factory = new();
    private static readonly string Local = FindLocal();
    private Process? _worker;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentQueue<EventBusInternalMessage> Published { get; } = new();
    public const string Key = "local-access-secret";

    private static string FindLocal()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, ".local");
    }

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("ALIBABA_OSS_ROOT", Path.Combine(Local, "oss"));
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v030");
        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.Subscribe<ObjectDiscoveryFinishedEvent>(DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent)), Collect);
        await Bus.Subscribe<DiscoveryRequestFinishedEvent>(DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent)), Collect);
        await Bus.Subscribe<StartDiscoveryEvent>(DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent)), Collect);

        var dir = AppContext.BaseDirectory;
        _worker = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.discovery.alibabacloud.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = new StreamWriter(Path.Combine(Path.GetTempPath(), "alibabacloud-discovery-tests.log")) { AutoFlush = true };
        _worker.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.BeginOutputReadLine();
        _worker.BeginErrorReadLine();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await TestConnection(CreateBucket(), Key).WaitAsync(TimeSpan.FromSeconds(5));
                return;
            }
            catch (TimeoutException) when (attempt < 30 && !_worker.HasExited)
            {
            }
        }
    }

    private Task Collect<T>(T message, CancellationToken _) where T : EventBusInternalMessage
    {
        Published.Enqueue(message);
        return Task.CompletedTask;
    }

    public static string CreateBucket(params string[] files)
    {
        var bucket = "bucket" + Guid.NewGuid().ToString("N")[..8];
        Directory.CreateDirectory(Path.Combine(Local, "oss", bucket));
        foreach (var file in files)
        {
            var path = Path.Combine(Local, "oss", bucket, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, "content of " + file);
        }

        return bucket;
    }

    public static string Storage(string bucket, string folder = "") => JsonParser<object>.Serialize(new
    {
        Id = "s1", Name = "alibaba cloud", StorageType = new { ProtocolType = 5, VendorType = 0 },
        Source = JsonParser<object>.Serialize(new { BucketName = bucket, FolderLocation = folder })
    })!;

    public static string AccountMetadata(string key) => JsonParser<object>.Serialize(new
    {
        Id = "a1", Credentials = JsonParser<object>.Serialize(new { AccessKeyId = "local-access-key", AccessKeySecret = key, Endpoint = "oss-local" })
    })!;

    public Task<StorageValidationRpcResponse> TestConnection(string bucket, string key) =>
        Bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(new RequestTestStorageConnectionRpcEvent
        {
            TenantId = null,
            TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.AlibabaCloudSdk),
            StorageMetadata = Storage(bucket),
            AccountMetadata = AccountMetadata(key)
        }, Options("request_test_storage_connection_"));

    public static EventBusOptions Options(string prefix) =>
        DiscoveryEvents.GetDirectEventBusOptions(prefix + Protocol + "_queue", DiscoveryEvents.DiscoveryToDiscoverySdkExchange, prefix + Protocol);

    public async Task<List<T>> WaitFor<T>(Func<T, bool> match, int count) where T : EventBusInternalMessage
    {
        for (var i = 0; i < 150; i++)
        {
            var found = Published.OfType<T>().Where(match).ToList();
            if (found.Count >= count) return found;
            await Task.Delay(200);
        }

        return Published.OfType<T>().Where(match).ToList();
    }

    public Task DisposeAsync()
    {
        _worker?.Kill(entireProcessTree: true);
        return Task.CompletedTask;
    }
}
