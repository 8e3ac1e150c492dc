using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace jalridex.mdss.remediations.amazonsdk.service.Tests;

/// <summary>
/// Hosts the worker with its own registrations (Program.ConfigureServices) on the RabbitMQ virtual host
/// v052 (.ci/servers.sh) against moto on 127.0.0.1:5000, and answers the object-identity and account
/// look-ups the central remediations and storages services would answer.
/// </summary>
public sealed class WorkerFixture : IAsyncLifetime
{
    [ModuleInitializer]
    internal static void Environment_()
    {
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v052");
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "amazonsdk-tests");
    }

    public const string Credentials = """{"ServiceUrl":{"s3ServiceUrl":"http://127.0.0.1:5000"},"AccessKeyId":"test","Secret":"test","RegionEndpoint":"us-east-1","UsePathStyleAddressing":true}""";
    private IHost _host = null!;

    public EventBus Bus { get; private set; } = null!;
    public ConcurrentDictionary<string, TaskCompletionSource<RemediationActionCompletedEvent>> Completed { get; } = new();
    public ConcurrentDictionary<string, TaskCompletionSource<TriggeredActionCompletedEvent>> TriggeredCompleted { get; } = new();
    public static string Account => JsonParser<AccountMessage>.Serialize(new AccountMessage
    {
        Id = "acc-s3", Name = "s3", Description = "", Credentials = Credentials, ProtocolType = ProtocolType.AwsSdk, AutoDiscovery = false, AutodiscoveryDestinationGroupId = ""
    });

    public static string Storage(string bucket, string folder = null) => JsonParser<StorageMessage>.Serialize(
        new StorageMessage("s3", "st-" + bucket, "c", new StorageTypeMessage(ProtocolType.AwsSdk, 0))
        { Source = JsonParser<object>.Serialize(new { BucketName = bucket, FolderLocation = folder }), AccountId = "acc-s3" });

    public async Task InitializeAsync()
    {
        var factory = new EventBusFactory();
        Bus = await factory.CreateEventBus(new EventBusConfig());
        await Bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await Bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { TriggeredCompleted.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await Bus.SubscribeRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            (_, _) => Task.FromResult(new ObjectIdentityDbEventRpcResponse { Result = RpcResponse.ResultType.Success, ObjectIdentityId = "oi-1" }));
        await Bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(Account).RootElement.Clone() }));
        _host = new HostBuilder().ConfigureServices(services => Program.ConfigureServices(services, factory)).Build();
        await _host.StartAsync();
        await Task.Delay(TimeSpan.FromSeconds(3));
    }

    public async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, string metadata, string storage, ObjectMessage objectMessage, string account = null)
    {
        var completed = Completed.GetOrAdd(objectMessage.Id, _ => new());
        var key = $"{RemediationsEvents.RemediationActionStartRoutingKeyPrefix}{ProtocolType.AwsSdk}";
        await Bus.Publish(new RemediationActionStartEvent
        {
            TenantId = null, ObjectId = objectMessage.Id, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage),
            ScanMetadata = JsonParser<ScanMessage>.Serialize(new ScanMessage("scan-1", ScanTypeMessage.Instant)), StorageMetadata = storage, AccountMetadata = account ?? Account,
            StorageProtocolType = ProtocolType.AwsSdk, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a-1", ActionType = type, ActionMetadata = metadata }
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key));
        return await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
    }

    public Task<TResponse> Rpc<TMessage, TResponse>(TMessage message, string prefix) where TMessage : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        Bus.PublishRpc<TMessage, TResponse>(message, RemediationsEvents.GetDirectEventBusOptions($"{prefix}{ProtocolType.AwsSdk}{RemediationsEvents.QueueTag}",
            RemediationsEvents.RemediationToRemediationsSdkExchange, $"{prefix}{ProtocolType.AwsSdk}"));

    public Task DisposeAsync() => _host.StopAsync();
}
