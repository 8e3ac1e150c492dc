using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.workflowmanager.service;
using Xunit;

namespace jalridex.mdss.workflowmanager.tests;

/// <summary>
/// Starts the workflow manager (its own Program and registrations) against the local servers
/// (.ci/servers.sh), on its own RabbitMQ virtual host, and talks to it over RabbitMQ the way its
/// callers do. It answers the storage, account, partition and scan-pool look-ups the storages, discovery and
/// scanning services would answer (storages from Storages; no scan pool), collects discovery starts and collects the scheduled-job registrations, completions and re-encryption
/// acknowledgements the service reports. Its Cloud real-time polling limit is 0 (reached whenever the deployment is Cloud).
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private static readonly EventBusFactory Factory = new();
    private Process? _service;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentDictionary<string, NewStorage> Storages { get; } = new();
    internal ConcurrentQueue<StartDiscoveryEvent> Discoveries { get; } = new();
    public ConcurrentQueue<AddScheduledJobEvent> ScheduledJobs { get; } = new();
    public ConcurrentQueue<ScheduledJobCompletionEvent> Completions { get; } = new();
    public ConcurrentQueue<DataReEncryptionAcknowledgedEvent> Acknowledgements { get; } = new();

    public async Task InitializeAsync()
    {
        Default("POSTGRESQL_URL", "Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres");
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v061");
        // The service encrypts account credentials of scan snapshots with the AES pass-phrase (see README).
        Default("MDSS_AES_PASSPHRASE", Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
        Environment.SetEnvironmentVariable("CLOUD_RTP_POLLING_LIMIT", "0");
        var dir = AppContext.BaseDirectory;
        _service = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(dir, "jalridex.mdss.workflowmanager.service.dll")])
            { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true })!;
        var log = TextWriter.Synchronized(new StreamWriter(Path.Combine(Path.GetTempPath(), "workflowmanager-service-test.log")) { AutoFlush = true });
        _service.OutputDataReceived += (_, e) => log.WriteLine(e.Data);
        _service.ErrorDataReceived += (_, e) => log.WriteLine(e.Data);
        _service.BeginOutputReadLine();
        _service.BeginErrorReadLine();

        Bus = await Factory.CreateEventBus(new EventBusConfig());
        await Bus.SubscribeRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StorageDbQuery),
            (e, _) => Task.FromResult(Storages.TryGetValue(e.Content!.Value.GetProperty("StorageId").GetString()!, out var storage)
                ? new StorageDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonSerializer.SerializeToElement(storage) }
                : new StorageDbQueryRpcResponse { Result = RpcResponse.ResultType.NotFound }));
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.AccountDbQueryEvent),
            (e, _) => Task.FromResult(new AccountDbQueryRpcResponse
                { Result = RpcResponse.ResultType.Success, Content = JsonSerializer.SerializeToElement(new AccountDto { Id = e.Content!.Value.GetProperty("AccountId").GetString()!, Credentials = "{\"AccessKeyId\":\"a\"}" }) }));
        await Bus.SubscribeRpc<ValidateStoragePartitionEvent, ValidateStoragePartitionRpcResponse>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ValidateStoragePartitionEvent),
            (_, _) => Task.FromResult(new ValidateStoragePartitionRpcResponse { Result = RpcResponse.ResultType.Success, IsValid = true }));
        // The scan-stopped fan-out exchange, as the discovery service (its subscriber) declares it.
        await Bus.Subscribe<ScanStoppedEvent>(EventBusOptions.ForFanoutSubscriber("scan_stopped_workflowmanager_test", "scan_fanout", new FanoutSubscriberQueueOptions()),
            (_, _) => Task.CompletedTask);
        await Bus.Subscribe<StartDiscoveryEvent>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.StartDiscovery),
            (e, _) => { Discoveries.Enqueue(e); return Task.CompletedTask; });
        await Bus.SubscribeRpc<GetSingleScanPoolEvent, GetSingleScanPoolRpcResponse>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.GetSingleScanPool),
            (_, _) => Task.FromResult(new GetSingleScanPoolRpcResponse { Result = RpcResponse.ResultType.NotFound }));
        await Bus.Subscribe<DataReEncryptionAcknowledgedEvent>(
            new EventBusOptions("data_re_encryption_acknowledged_queue", "encryption_acknowledged", "direct", "data_re_encryption_acknowledged", new QueueOptions()),
            (e, _) => { Acknowledgements.Enqueue(e); return Task.CompletedTask; });
        await Bus.Subscribe<AddScheduledJobEvent>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.AddScheduledJob),
            (e, _) => { ScheduledJobs.Enqueue(e); return Task.CompletedTask; });
        await Bus.Subscribe<ScheduledJobCompletionEvent>(WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ScheduledJobCompletion),
            (e, _) => { Completions.Enqueue(e); return Task.CompletedTask; });

        // The service is up once it answers a workflow look-up.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await Rpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(new GetSingleWorkflowEvent
                    { SingleWorkflowFilter = new SingleWorkflowFilter { ShouldGetDefault = true }, TenantId = "" }).WaitAsync(TimeSpan.FromSeconds(5));
                return;
            }
            catch (TimeoutException) when (attempt < 40 && !_service.HasExited)
            {
            }
        }
    }

    public Task<TResponse> Rpc<TEvent, TResponse>(TEvent message) where TEvent : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        Bus.PublishRpc<TEvent, TResponse>(message, WorkflowManagerEvents.GetOptions(typeof(TEvent).Name));

    public static async Task<T> Next<T>(ConcurrentQueue<T> queue, Func<T, bool> match)
    {
        for (var i = 0; i < 300; i++)
        {
            var found = queue.FirstOrDefault(match);
            if (found != null) return found;
            await Task.Delay(100);
        }

        throw new TimeoutException($"No {typeof(T).Name} arrived");
    }

    public Task DisposeAsync()
    {
        _service?.Kill(true);
        return Task.CompletedTask;
    }

    private static void Default(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
    }
}
