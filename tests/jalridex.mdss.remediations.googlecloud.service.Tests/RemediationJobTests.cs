using System.Collections.Concurrent;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.googlecloud.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations and the real bus (virtual host v074, made by .ci/servers.sh),
/// over the Google Cloud Storage stand-in (GOOGLE_CLOUD_STORAGE_ENDPOINT, default 127.0.0.1:8011, whose buckets are the folders
/// .local/gcs/&lt;bucket&gt; and whose key is .local/gcs-service-account.json); the test answers the central service's RPCs.
/// </summary>
public sealed class RemediationJobTests
{
    private const ProtocolType Protocol = ProtocolType.GoogleCloudSdk;
    private static readonly string Local = FindLocal();
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<EventBusInternalMessage>> Completed = new();

    private readonly string _bucket = "v074-" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _account, _storage, _source;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v074");
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GOOGLE_CLOUD_STORAGE_ENDPOINT")))
            Environment.SetEnvironmentVariable("GOOGLE_CLOUD_STORAGE_ENDPOINT", "http://127.0.0.1:8011/");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "googlecloud-tests-passphrase");
        Directory.CreateDirectory(Path.Combine(Local, "gcs", _bucket));
        _account = JsonConvert.SerializeObject(new { Id = "acc", Name = "gcs", Description = "", ProtocolType = (int)Protocol, AutoDiscovery = false,
            AutodiscoveryDestinationGroupId = "", Credentials = JsonConvert.SerializeObject(new { Json = File.ReadAllText(Path.Combine(Local, "gcs-service-account.json")), UseAdc = false }) });
        _storage = Storage("quarantine", "quarantine");
        _source = Storage("src", "source");
    }

    private string Storage(string id, string folder) => JsonConvert.SerializeObject(new { Id = id, Name = id, ClientId = "c", AccountId = "acc",
        Source = JsonConvert.SerializeObject(new { BucketName = _bucket, FolderLocation = folder }), StorageType = new { ProtocolType = (int)Protocol, VendorType = 8 } });

    private static string FindLocal()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, ".local");
    }

    /// <summary>The worker on the real bus, with the central service's RPCs answered, once per test run.</summary>
    private static readonly Lazy<Task<IEventBus>> Bus = new(async () =>
    {
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        await bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ActionDetails.ActionId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.SubscribeRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            (_, _) => Task.FromResult(new ObjectIdentityDbEventRpcResponse { Result = RpcResponse.ResultType.Success, ObjectIdentityId = "oi1" }));
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<IRemediationActionsService>().OnStarted();
        await provider.GetRequiredService<ITriggeredActionsService>().OnStarted();
        return bus;
    });

    [Fact]
    public async Task Keep_move_delete_encrypt_revert_and_rollback_run_on_the_bucket_and_what_cannot_be_done_is_reported()
    {
        var bus = await Bus.Value;
        var bucket = Path.Combine(Local, "gcs", _bucket);
        var source = Path.Combine(Directory.CreateDirectory(Path.Combine(bucket, "source", "docs")).FullName, "eicar.txt");
        await File.WriteAllTextAsync(source, "infected");
        var kept = Path.Combine(Directory.CreateDirectory(Path.Combine(bucket, "quarantine", "docs")).FullName, "report.txt");
        await File.WriteAllTextAsync(kept, "original");

        // a keep leaves the object; tagging is refused
        Assert.Equal(RemediationResult.Success, (await Run(bus, RemediationActionType.KeepBlocked, _storage, Report, "{}")).Result);
        Assert.Equal("original", await File.ReadAllTextAsync(kept));
        var tagging = await Run(bus, RemediationActionType.Tagging, _storage, Report, "{}");
        Assert.Equal(RemediationResult.Error, tagging.Result);
        Assert.Contains("not supported", tagging.RemediationError.Summary + tagging.RemediationError.Details);

        // a blocked move to the quarantine storage: the source's signed link (from the source's get_object_information) is copied there
        var information = await bus.PublishRpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(new GetObjectInformationRpcEvent
        {
            ObjectMetadata = JsonConvert.SerializeObject(new { Id = "e1", Name = "eicar.txt", Path = "docs/eicar.txt", ScanId = "s1" }), StorageMetadata = _source,
            AccountMetadata = _account, StorageProtocolType = Protocol, TenantId = null
        }, Direct(RemediationsEvents.GetObjectInformationRoutingKeyPrefix));
        Assert.Equal(RpcResponse.ResultType.Success, information.Result);
        var move = await Run(bus, RemediationActionType.MoveBlocked, _storage, new { Id = "e1", Name = information.ObjectNameWithFolderStructure, Path = "docs/eicar.txt", ScanId = "s1" },
            JsonConvert.SerializeObject(new
            {
                ObjectDownloadInformation = information.DownloadObjectInformation, SourceStorageMetadata = _source, SourceAccountMetadata = _account,
                DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, OriginalObjectPath = "docs/eicar.txt", RelativeObjectName = "eicar.txt",
                IsCdrDependentAction = false
            }));
        Assert.Equal(RemediationResult.Success, move.Result);
        Assert.Equal("infected", await File.ReadAllTextAsync(Path.Combine(bucket, "quarantine", "docs", "eicar.txt")));

        // a delete removes the source's object; a second one finds it missing and fails
        var eicar = new { Id = "e1", Name = "eicar.txt", Path = "docs/eicar.txt", ScanId = "s1" };
        Assert.Equal(RemediationResult.Success, (await Run(bus, RemediationActionType.Delete, _source, eicar, "{}")).Result);
        Assert.False(File.Exists(source));
        var missing = await Run(bus, RemediationActionType.Delete, _source, eicar, "{}");
        Assert.Equal(RemediationResult.Failed, missing.Result);
        Assert.Contains("Failed to delete object", missing.RemediationError.Summary);

        // Deep CDR encrypt replaces the kept original by its encrypted copy, and reverting the encryption puts it back
        var encrypt = await Run(bus, RemediationActionType.KeptOriginal, _storage, Report,
            JsonConvert.SerializeObject(new ObjectCdrConvertedNameEventData("report.txt") { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Encrypt }));
        Assert.Equal(RemediationResult.Success, encrypt.Result);
        Assert.False(File.Exists(kept));
        Assert.NotEqual("original", await File.ReadAllTextAsync(Path.Combine(bucket, "quarantine", "docs", "report_encrypted.txt")));

        var revert = Completed.GetOrAdd(_bucket, _ => new());
        await bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(_account).RootElement.Clone() }));
        await bus.Publish(new TriggeredActionStartEvent
        {
            ObjectId = _bucket, ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{}", StorageMetadata = _storage, RemediationMetadata = "",
            Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = Protocol, TenantId = null
        }, Direct(RemediationsEvents.TriggeredActionStartRoutingKeyPrefix));
        Assert.Equal(RemediationResult.Success, ((TriggeredActionCompletedEvent)await revert.Task.WaitAsync(TimeSpan.FromMinutes(1))).Result);
        Assert.Equal("original", await File.ReadAllTextAsync(kept));
        Assert.False(File.Exists(Path.Combine(bucket, "quarantine", "docs", "report_encrypted.txt")));

        // a rollback on the source removes the sanitized copy and renames the kept original back
        await File.WriteAllTextAsync(kept + RenameObjectHelpers.TempObjectSuffix, "before sanitizing");
        var rollback = await bus.PublishRpc<RollbackToOriginalRpcEvent, RollbackToOriginalRpcResponse>(new RollbackToOriginalRpcEvent
        {
            ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            StorageProtocolType = Protocol, TenantId = null
        }, Direct("rollback_action_source_start_"));
        Assert.Equal(RpcResponse.ResultType.Success, rollback.Result);
        Assert.Equal("before sanitizing", await File.ReadAllTextAsync(kept));
        Assert.False(File.Exists(kept + RenameObjectHelpers.TempObjectSuffix));
    }

    private static readonly object Report = new { Id = "f1", Name = "report.txt", Path = "docs/report.txt", ScanId = "s1" };

    private static EventBusOptions Direct(string prefix) =>
        RemediationsEvents.GetDirectEventBusOptions(prefix + Protocol + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, prefix + Protocol);

    private async Task<RemediationActionCompletedEvent> Run(IEventBus bus, RemediationActionType type, string storage, object objectMessage, string actionMetadata)
    {
        var id = Guid.NewGuid().ToString("N");
        var completed = Completed.GetOrAdd(id, _ => new());
        await bus.Publish(new RemediationActionStartEvent
        {
            ObjectId = "f1", ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage), StorageProtocolType = Protocol, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = id, ActionType = type, ActionMetadata = actionMetadata }
        }, Direct(RemediationsEvents.RemediationActionStartRoutingKeyPrefix));
        return (RemediationActionCompletedEvent)await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
    }
}
