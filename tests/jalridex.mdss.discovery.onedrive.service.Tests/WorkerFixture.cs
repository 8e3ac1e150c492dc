using System.Collections.Concurrent;
using System.Diagnostics;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.discovery.onedrive.service.Tests;

/// <summary>
/// Starts the OneDrive discovery worker (its own Program and registrations, on its own RabbitMQ virtual host) against the
/// local servers (.ci/servers.sh: RabbitMQ, Redis and the Graph stand-in on https://127.0.0.1:8010 over .local/graph, whose
/// certificate is in .local/ca-bundle.pem) and collects what it publishes. Each test gets its own user drive.
/// </summary>
public sealed class WorkerFixture : IAsyncLifetime
{
    private const string Protocol = nameof(StorageProtocolType.GraphSdk);
    private static readonly EventBusFactory Factory = new();
    private static readonly string Local = FindLocal();
    private Process? _worker;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentQueue<EventBusInternalMessage> Published { get; } = new();

    private static string FindLocal()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, ".local");
    }

    private static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
    }

    public async Task InitializeAsync()
    {
        Default("GRAPH_BASE_URL", "https://127.0.0.1:8010/v1.0");
        Default("GRAPH_AUTHORITY_HOST", "https://127.0.0.1:8010/");
        Default("MDSS_AES_PASSPHRASE", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", Path.Combine(Local, "ca-bundle.pem"));
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v036");
        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.Subscribe<ObjectDiscoveryFinishedEvent>(DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent)), Collect);
        await Bus.Subscribe<DiscoveryRequestFinishedEvent>(DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent)), Collect);
        await Bus.Subscribe<StartDiscoveryEvent>(DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent)), Collect);

        var dir = AppContext.BaseDirectory;
        _worker = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.discovery.onedrive.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = new StreamWriter(Path.Combine(Path.GetTempPath(), "onedrive-discovery-tests.log")) { AutoFlush = true };
        _worker.OutputDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.ErrorDataReceived += (_, e) => { lock (log) log.WriteLine(e.Data); };
        _worker.BeginOutputReadLine();
        _worker.BeginErrorReadLine();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await TestConnection("local-secret").WaitAsync(TimeSpan.FromSeconds(5));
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

    /// <summary>A user with a OneDrive holding the given files; returns the user principal name (also the drive id).</summary>
    public static string CreateDrive(params string[] files)
    {
        var upn = "u" + Guid.NewGuid().ToString("N")[..8] + "@local.test";
        Directory.CreateDirectory(Path.Combine(Local, "graph", upn));
        AddFiles(upn, files);
        return upn;
    }

    public static void AddFiles(string upn, params string[] files)
    {
        foreach (var file in files)
        {
            var path = Path.Combine(Local, "graph", upn, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, "content of " + file);
        }
    }

    /// <summary>An HTTP client that trusts the Graph stand-in's own certificate (this process started before SSL_CERT_FILE named it).</summary>
    public static HttpClient GraphHttpClient()
    {
        var certificate = System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(Local, "graph-server.crt")));
        return new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, presented, _, _) => presented?.Thumbprint == certificate.Thumbprint });
    }

    public static string Storage() => JsonParser<object>.Serialize(new
    {
        Id = "s1", Name = "onedrive", StorageType = new { ProtocolType = 1, VendorType = 0 }, Source = JsonParser<object>.Serialize(new { Group = "" })
    })!;

    public static string AccountMetadata(string secret) => JsonParser<object>.Serialize(new
    {
        Id = "a1",
        Credentials = JsonParser<object>.Serialize(new
        {
            TenantId = "local-tenant", ClientId = "local-client", ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64(secret)
        })
    })!;

    public Task<StorageValidationRpcResponse> TestConnection(string secret) =>
        Bus.PublishRpc<RequestTestStorageConnectionRpcEvent, StorageValidationRpcResponse>(new RequestTestStorageConnectionRpcEvent
        {
            TenantId = null,
            TestStorageConnectionInformation = new TestStorageConnectionInformation(StorageProtocolType.GraphSdk),
            StorageMetadata = Storage(),
            AccountMetadata = AccountMetadata(secret)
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
