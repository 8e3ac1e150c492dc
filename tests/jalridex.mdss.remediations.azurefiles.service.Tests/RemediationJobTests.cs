using System.Collections.Concurrent;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.azurefiles.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations on the real bus (virtual host v073, made by .ci/servers.sh),
/// over the Azure Files stand-in (AZURE_FILES_ENDPOINT, by default the one on 8012 over .local/azurefiles); the test answers
/// the central service's object identity and account queries. Each case gets its own share.
/// </summary>
public sealed class RemediationJobTests
{
    private const string Account = "devstoreaccount1";
    private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<EventBusInternalMessage>> Completed = new();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Environment_()
    {
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v073");
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AZURE_FILES_ENDPOINT")))
            Environment.SetEnvironmentVariable("AZURE_FILES_ENDPOINT", "http://127.0.0.1:8012/{0}");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "azurefiles-tests-passphrase");
    }

    private static readonly string AccountMetadata = JsonConvert.SerializeObject(new { Id = "acc", Name = "files", Credentials = JsonConvert.SerializeObject(new { AccountName = Account, AccountKey = Key }) });

    /// <summary>The worker's host registrations on the real bus, once per test run, with the central service's queries answered.</summary>
    private static readonly Lazy<Task<IEventBus>> Bus = new(async () =>
    {
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        await bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.SubscribeRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            (_, _) => Task.FromResult(new ObjectIdentityDbEventRpcResponse { Result = RpcResponse.ResultType.Success, ObjectIdentityId = "oi" }));
        await bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(AccountMetadata).RootElement.Clone() }));
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<IRemediationActionsService>().OnStarted();
        await provider.GetRequiredService<ITriggeredActionsService>().OnStarted();
        return bus;
    });

    [Theory]
    [InlineData("keep")]
    [InlineData("move")]
    [InlineData("delete")]
    [InlineData("delete missing")]
    [InlineData("tagging")]
    [InlineData("encrypt and revert")]
    [InlineData("rollback")]
    [InlineData("delete folders")]
    public async Task Remediations_change_the_share(string job)
    {
        var bus = await Bus.Value;
        var share = "t073-" + Guid.NewGuid().ToString("N")[..12];
        var folder = Directory.CreateDirectory(Path.Combine(SharesRoot, share, "q", "docs")).FullName;
        var report = Path.Combine(folder, "report.txt");
        var storage = Storage(share);
        if (job != "delete missing") await File.WriteAllTextAsync(report, "original");

        switch (job)
        {
            case "keep":
                Assert.Equal(RemediationResult.Success, (await Run(bus, RemediationActionType.KeepBlocked, storage, "{}")).Result);
                Assert.Equal("original", await File.ReadAllTextAsync(report));
                break;
            case "move":
                var source = Storage(share, "");
                var information = await bus.PublishRpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(new GetObjectInformationRpcEvent
                {
                    ObjectMetadata = JsonConvert.SerializeObject(Report), StorageMetadata = source, AccountMetadata = AccountMetadata, StorageProtocolType = ProtocolType.AzureFilesSdk, TenantId = null
                }, Options(RemediationsEvents.GetObjectInformationRoutingKeyPrefix));
                var quarantine = "t073-" + Guid.NewGuid().ToString("N")[..12];
                Directory.CreateDirectory(Path.Combine(SharesRoot, quarantine));
                var moved = await Run(bus, RemediationActionType.MoveBlocked, Storage(quarantine, "quarantine"), JsonConvert.SerializeObject(new
                {
                    ObjectDownloadInformation = information.DownloadObjectInformation, SourceStorageMetadata = source, SourceAccountMetadata = AccountMetadata,
                    OriginalObjectPath = "q/docs/report.txt", RelativeObjectName = "report.txt", IsCdrDependentAction = false
                }), new { Id = "f1", Name = information.ObjectNameWithFolderStructure, Path = "q/docs/report.txt", ScanId = "s1" });
                Assert.Equal(RemediationResult.Success, moved.Result);
                Assert.Equal("original", await File.ReadAllTextAsync(Path.Combine(SharesRoot, quarantine, "quarantine", "q", "docs", "report.txt")));
                break;
            case "delete":
                Assert.Equal(RemediationResult.Success, (await Run(bus, RemediationActionType.Delete, storage, "{}")).Result);
                Assert.False(File.Exists(report));
                break;
            case "delete missing":
                var missing = await Run(bus, RemediationActionType.Delete, storage, "{}");
                Assert.Equal(RemediationResult.Failed, missing.Result);
                Assert.Contains("ResourceNotFound", missing.RemediationError.Summary + missing.RemediationError.Details);
                break;
            case "tagging":
                var tagging = await Run(bus, RemediationActionType.Tagging, storage, "{}");
                Assert.Equal(RemediationResult.Error, tagging.Result);
                Assert.Contains("not supported", tagging.RemediationError.Summary + tagging.RemediationError.Details);
                break;
            case "encrypt and revert":
                var encrypted = await Run(bus, RemediationActionType.KeptOriginal, storage,
                    JsonConvert.SerializeObject(new ObjectCdrConvertedNameEventData("report.txt") { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Encrypt }));
                Assert.Equal(RemediationResult.Success, encrypted.Result);
                Assert.False(File.Exists(report));
                Assert.NotEqual("original", await File.ReadAllTextAsync(Path.Combine(folder, "report_encrypted.txt")));

                var id = Guid.NewGuid().ToString("N");
                await bus.Publish(new TriggeredActionStartEvent
                {
                    ObjectId = id, ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{}", StorageMetadata = storage, RemediationMetadata = "",
                    Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = ProtocolType.AzureFilesSdk, TenantId = null
                }, Options(RemediationsEvents.TriggeredActionStartRoutingKeyPrefix));
                var reverted = (TriggeredActionCompletedEvent)await Completed.GetOrAdd(id, _ => new()).Task.WaitAsync(TimeSpan.FromMinutes(1));
                Assert.Equal(RemediationResult.Success, reverted.Result);
                Assert.Equal("original", await File.ReadAllTextAsync(report));
                Assert.False(File.Exists(Path.Combine(folder, "report_encrypted.txt")));
                break;
            case "rollback":
                await File.WriteAllTextAsync(report + RenameObjectHelpers.TempObjectSuffix, "before sanitizing");
                var rollback = await bus.PublishRpc<RollbackToOriginalRpcEvent, RollbackToOriginalRpcResponse>(new RollbackToOriginalRpcEvent
                {
                    ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = storage, AccountMetadata = AccountMetadata,
                    StorageProtocolType = ProtocolType.AzureFilesSdk, TenantId = null
                }, Options("rollback_action_source_start_"));
                Assert.Equal(RpcResponse.ResultType.Success, rollback.Result);
                Assert.Equal("before sanitizing", await File.ReadAllTextAsync(report));
                Assert.False(File.Exists(report + RenameObjectHelpers.TempObjectSuffix));
                break;
            case "delete folders":
                Directory.CreateDirectory(Path.Combine(SharesRoot, share, "q", "empty"));
                var folders = await bus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
                {
                    StorageMetadata = storage, AccountMetadata = AccountMetadata, FolderPaths = ["q/empty", "q/docs", "q/gone"], StorageProtocolType = ProtocolType.AzureFilesSdk, TenantId = null
                }, Options(RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix));
                Assert.Equal(["q/empty"], folders.SuccessfullyDeletedFolders);
                Assert.False(Directory.Exists(Path.Combine(SharesRoot, share, "q", "empty")));
                Assert.True(File.Exists(report));
                break;
        }
    }

    private static readonly object Report = new { Id = "f1", Name = "report.txt", Path = "q/docs/report.txt", ScanId = "s1" };

    private static string SharesRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Security.slnx"))) dir = dir.Parent!;
            return Path.Combine(dir.FullName, ".local", "azurefiles", Account);
        }
    }

    private static string Storage(string share, string folder = "q") => JsonConvert.SerializeObject(new
    {
        Id = share, Name = share, ClientId = "c", Source = JsonConvert.SerializeObject(new { ShareName = share, FolderLocation = folder }),
        StorageType = new { ProtocolType = (int)ProtocolType.AzureFilesSdk }, AccountId = "acc"
    });

    private static EventBusOptions Options(string prefix) =>
        RemediationsEvents.GetDirectEventBusOptions($"{prefix}{ProtocolType.AzureFilesSdk}{RemediationsEvents.QueueTag}", RemediationsEvents.RemediationToRemediationsSdkExchange,
            $"{prefix}{ProtocolType.AzureFilesSdk}");

    private static async Task<RemediationActionCompletedEvent> Run(IEventBus bus, RemediationActionType type, string storage, string actionMetadata, object objectMessage = null)
    {
        var id = Guid.NewGuid().ToString("N");
        await bus.Publish(new RemediationActionStartEvent
        {
            ObjectId = id, ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = storage, AccountMetadata = AccountMetadata,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage ?? Report), StorageProtocolType = ProtocolType.AzureFilesSdk, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a1", ActionType = type, ActionMetadata = actionMetadata }
        }, Options(RemediationsEvents.RemediationActionStartRoutingKeyPrefix));
        return (RemediationActionCompletedEvent)await Completed.GetOrAdd(id, _ => new()).Task.WaitAsync(TimeSpan.FromMinutes(1));
    }
}
