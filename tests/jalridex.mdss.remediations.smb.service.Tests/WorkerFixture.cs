using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace jalridex.mdss.remediations.smb.service.Tests;

/// <summary>
/// Hosts the worker with its own registrations (Program.ConfigureServices) on the RabbitMQ virtual host
/// v056 (.ci/servers.sh) against the samba share "mdss" on 127.0.0.1:445, and answers the object-identity and account
/// look-ups the central remediations and storages services would answer.
/// </summary>
public sealed class WorkerFixture : IAsyncLifetime
{
    [ModuleInitializer]
    internal static void Environment_()
    {
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v056");
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "smb-tests");
    }

    public const string Credentials = """{"Host":"127.0.0.1","Port":"445","User":"root","Secret":"mdss"}""";
    private IHost _host = null!;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentDictionary<string, TaskCompletionSource<RemediationActionCompletedEvent>> Completed { get; } = new();
    public ConcurrentDictionary<string, TaskCompletionSource<TriggeredActionCompletedEvent>> TriggeredCompleted { get; } = new();
    public ConcurrentQueue<ObjectIdentityDbRpcEvent> IdentityRequests { get; } = new();
    public static string Account => JsonParser<AccountMessage>.Serialize(new AccountMessage
    {
        Id = "acc-smb", Name = "smb", Description = "", Credentials = Credentials, ProtocolType = ProtocolType.Smb, AutoDiscovery = false, AutodiscoveryDestinationGroupId = ""
    });

    public static string Storage(string sharePath) => JsonParser<StorageMessage>.Serialize(
        new StorageMessage("smb", "st-" + sharePath, "c", new StorageTypeMessage(ProtocolType.Smb, 0))
        { Source = JsonParser<object>.Serialize(new { SharePath = sharePath }), AccountId = "acc-smb" });

    public async Task InitializeAsync()
    {
        var factory = new EventBusFactory();
        Bus = await factory.CreateEventBus(new EventBusConfig());
        await Bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await Bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { TriggeredCompleted.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await Bus.SubscribeRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            (e, _) => { IdentityRequests.Enqueue(e); return Task.FromResult(new ObjectIdentityDbEventRpcResponse { Result = RpcResponse.ResultType.Success, ObjectIdentityId = "oi-1" }); });
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(Account).RootElement.Clone() }));
        _host = new HostBuilder().ConfigureServices(services => Program.ConfigureServices(services, factory)).Build();
        await _host.StartAsync();
        await Task.Delay(TimeSpan.FromSeconds(3));
    }

    public async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, string metadata, string storage, ObjectMessage objectMessage)
    {
        var completed = Completed.GetOrAdd(objectMessage.Id, _ => new());
        var key = $"{RemediationsEvents.RemediationActionStartRoutingKeyPrefix}{ProtocolType.Smb}";
        await Bus.Publish(new RemediationActionStartEvent
        {
            TenantId = null, ObjectId = objectMessage.Id, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage),
            ScanMetadata = JsonParser<ScanMessage>.Serialize(new ScanMessage("scan-1", ScanTypeMessage.Instant)), StorageMetadata = storage, AccountMetadata = Account,
            StorageProtocolType = ProtocolType.Smb, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a-1", ActionType = type, ActionMetadata = metadata }
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key));
        return await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
    }

    public Task<TResponse> Rpc<TMessage, TResponse>(TMessage message, string prefix) where TMessage : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        Bus.PublishRpc<TMessage, TResponse>(message, RemediationsEvents.GetDirectEventBusOptions($"{prefix}{ProtocolType.Smb}{RemediationsEvents.QueueTag}",
            RemediationsEvents.RemediationToRemediationsSdkExchange, $"{prefix}{ProtocolType.Smb}"));

    public Task DisposeAsync() => _host.StopAsync();
}
