using System.Collections.Concurrent;
using System.Diagnostics;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.discovery.azurefiles.service.Tests;

/// <summary>
/// Starts the Azure Files discovery worker (its own Program and registrations, on its own RabbitMQ virtual host) against the local servers
/// (.ci/servers.sh: RabbitMQ, Redis and the Azure Files stand-in on 8012 over .local/azurefiles) and collects
/// what it publishes for the central discovery. Each test gets its own share folder.
/// </summary>
public sealed class WorkerFixture : IAsyncLifetime
{
    public const string Account = "devstoreaccount1";
    public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    private const string Protocol = nameof(StorageProtocolType.AzureFilesSdk);
    private static readonly EventBusFactory Factory = new();
    private Process? _worker;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentQueue<EventBusInternalMessage> Published { get; } = new();

    public static string SharesRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx"))) dir = dir.Parent!;
            return Path.Combine(dir.FullName, ".local", "azurefiles", Account);
        }
    }

    public async Task InitializeAsync()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AZURE_FILES_ENDPOINT")))
            Environment.SetEnvironmentVariable("AZURE_FILES_ENDPOINT", "http://127.0.0.1:8012/{0}");
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v033");
        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.Subscribe<ObjectDiscoveryFinishedEvent>(DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent)), Collect);
        await Bus.Subscribe<DiscoveryRequestFinishedEvent>(DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent)), Collect);
        await Bus.Subscribe<StartDiscoveryEvent>(DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent)), Collect);

        var dir = AppContext.BaseDirectory;
        _worker = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.discovery.azurefiles.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = new StreamWriter(Path.Combine(Path.GetTempPath(), "azurefiles-discovery-tests.log")) { AutoFlush = true };
        _worker.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.BeginOutputReadLine();
        _worker.BeginErrorReadLine();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await TestConnection(CreateShare(), Key).WaitAsync(TimeSpan.FromSeconds(5));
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

    public static string CreateShare(params string[] files)
    {
        var share = "share" + Guid.NewGuid().ToString("N")[..8];
        foreach (var file in files)
        {
            var path = Path.Combine(SharesRoot, share, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, "content of " + file);
        }

        Directory.CreateDirectory(Path.Combine(SharesRoot, share));
        return share;
    }

    public static string Storage(string share, string folder = "") => JsonParser<object>.Serialize(new
    {
        Id = "s1", Name = "azure files", StorageType = new { ProtocolType = 7, VendorType = 0 },
        Source = JsonParser<object>.Serialize(new { ShareName = share, FolderLocation = folder })
    })!;

    public static string AccountMetadata(string key) => JsonParser<object>.Serialize(new
    {
        Id = "a1", Credentials = JsonParser<object>.Serialize(new { AccountName = Account, AccountKey = key })
    })!;

    public Task<StorageValidationRpcResponse> TestConnection(string share, string key) =>
        Bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(new RequestTestStorageConnectionRpcEvent
        {
            TenantId = null,
            TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.AzureFilesSdk),
            StorageMetadata = Storage(share),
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
