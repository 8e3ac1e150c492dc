using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.alibabacloud.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations, over the OSS stand-in folder; the bus is a recorder, but for
/// the refusals, which run on the real bus (virtual host v051, made by .ci/servers.sh).
/// </summary>
public sealed class RemediationJobTests
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Environment_() => Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v051");

    private readonly RecordingBus _bus;
    private readonly string _bucket;
    private readonly string _storage, _account;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "alibaba-tests-passphrase");
        var root = Path.Combine(Path.GetTempPath(), "oss051-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ALIBABA_OSS_ROOT", root);
        _bucket = Directory.CreateDirectory(Path.Combine(root, "bkt")).FullName;
        _account = JsonConvert.SerializeObject(new { Id = "acc", Name = "oss", Description = "", ProtocolType = 5, AutoDiscovery = false, AutodiscoveryDestinationGroupId = "",
            Credentials = JsonConvert.SerializeObject(new { AccessKeyId = "local-access-key", AccessKeySecret = "local-access-secret", Endpoint = "oss-local" }) });
        _storage = JsonConvert.SerializeObject(new { Id = "st", Name = "oss", ClientId = "c", Source = "{\"BucketName\":\"bkt\",\"FolderLocation\":\"quarantine\"}",
            StorageType = new { ProtocolType = 5, VendorType = 9 }, AccountId = "acc" });
        _bus = new RecordingBus(_account);

        var services = new ServiceCollection();
        Program.ConfigureHost(services, new EventBusFactory());
        services.AddSingleton<IEventBusService>(_bus);
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IRemediationActionsService>().OnStarted().GetAwaiter().GetResult();
        provider.GetRequiredService<ITriggeredActionsService>().OnStarted().GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Move_puts_the_object_under_its_destination_name_in_the_storage_folder()
    {
        using var source = Serve("hello oss");

        var completed = await Run(RemediationActionType.MoveAllowed, new { Id = "f1", Name = "docs/report.txt", Path = "docs/report.txt", ScanId = "s1" },
            Move(source.Prefixes.Single() + "report.txt"));

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("hello oss", await File.ReadAllTextAsync(Path.Combine(_bucket, "quarantine", "docs", "report.txt")));
    }

    [Theory]
    [InlineData(RemediationActionType.Delete, false)]
    [InlineData(RemediationActionType.KeepBlocked, true)]
    public async Task Delete_removes_the_object_and_keep_leaves_it(RemediationActionType type, bool stays)
    {
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(_bucket, "quarantine", "docs")).FullName, "report.txt");
        await File.WriteAllTextAsync(file, "x");

        var completed = await Run(type, Report, "{\"IsCdrDependentAction\":false}");

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal(stays, File.Exists(file));
    }

    [Fact]
    public async Task Move_of_a_missing_source_object_reports_the_failure()
    {
        using var source = Serve(null);

        var completed = await Run(RemediationActionType.MoveAllowed, Report, Move(source.Prefixes.Single() + "missing.txt"));

        Assert.Equal(RemediationResult.Failed, completed.Result);
        Assert.Contains("Failed to download object", completed.RemediationError.Summary);
    }

    private static readonly ConcurrentDictionary<string, TaskCompletionSource<RemediationActionCompletedEvent>> RealBusCompleted = new();

    /// <summary>The worker's own bus service and remediation subscriptions on the real bus, once per test run.</summary>
    private static readonly Lazy<Task<IEventBus>> RealBus = new(async () =>
    {
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        await bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { RealBusCompleted.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        await services.BuildServiceProvider().GetRequiredService<IRemediationActionsService>().OnStarted();
        return bus;
    });

    [Theory]
    [InlineData(RemediationActionType.Delete, "The specified key does not exist")]
    [InlineData(RemediationActionType.Tagging, "not supported")]
    public async Task Delete_of_a_missing_object_and_tagging_are_refused(RemediationActionType type, string reason)
    {
        var bus = await RealBus.Value;
        var completed = RealBusCompleted.GetOrAdd(type.ToString(), _ => new());
        var key = RemediationsEvents.RemediationActionStartRoutingKeyPrefix + ProtocolType.AlibabaCloudSdk;

        await bus.Publish(new RemediationActionStartEvent
        {
            ObjectId = type.ToString(), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(Report), StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a1", ActionType = type, ActionMetadata = "{\"IsCdrDependentAction\":false}" }
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key));

        var result = await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
        Assert.Equal(RemediationResult.Error, result.Result);
        Assert.Contains(reason, result.RemediationError.Summary + result.RemediationError.Details);
    }

    [Fact]
    public async Task Delete_empty_folders_deletes_the_empty_one_and_keeps_the_full_one()
    {
        var bus = await RealBus.Value;
        Directory.CreateDirectory(Path.Combine(_bucket, "docs", "empty"));
        await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(Path.Combine(_bucket, "docs", "full")).FullName, "kept.txt"), "x");
        var key = RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix + ProtocolType.AlibabaCloudSdk;

        var response = await bus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            StorageMetadata = _storage, AccountMetadata = _account, FolderPaths = ["docs/empty/", "docs/full/"], StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key)).WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(["docs/empty/"], response.SuccessfullyDeletedFolders);
        Assert.False(Directory.Exists(Path.Combine(_bucket, "docs", "empty")));
        Assert.True(File.Exists(Path.Combine(_bucket, "docs", "full", "kept.txt")));
    }

    [Fact]
    public async Task Sanitize_uploads_the_engines_sanitized_file()
    {
        using var engine = Serve("clean content");
        var metadata = JsonConvert.SerializeObject(new ObjectSanitizationMetadata
        {
            ScanInstanceMessage = new ScanInstanceMessage { Url = engine.Prefixes.Single(), ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k", MdCoreSessionCookie = "session_id=s1" }, ScanDataId = "d1",
            SanitizedObjectMetadata = JsonConvert.SerializeObject(new { Id = "f1s", Name = "clean.txt", Path = "docs/clean.txt", ScanId = "s1" }),
            ObjectNameWithFolderStructure = "docs/clean.txt", SourceStorageMetadata = _storage, SourceAccountMetadata = _account
        });

        var completed = await Run(RemediationActionType.KeepSanitized, Report, metadata);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("clean content", await File.ReadAllTextAsync(Path.Combine(_bucket, "quarantine", "docs", "clean.txt")));
    }

    [Fact]
    public async Task Deep_cdr_encrypt_replaces_the_original_by_its_encrypted_copy()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_bucket, "quarantine", "docs")).FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "report.txt"), "original");

        var completed = await Run(RemediationActionType.KeptOriginal, Report,
            JsonConvert.SerializeObject(new ObjectCdrConvertedNameEventData("report.txt") { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Encrypt }));

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(File.Exists(Path.Combine(folder, "report.txt")));
        Assert.NotEqual("original", await File.ReadAllTextAsync(Path.Combine(folder, "report_encrypted.txt")));
    }

    [Fact]
    public async Task Rollback_removes_the_sanitized_copy_and_restores_the_original()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_bucket, "quarantine", "docs")).FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "report.txt"), "sanitized");
        await File.WriteAllTextAsync(Path.Combine(folder, "report.txt" + RenameObjectHelpers.TempObjectSuffix), "original");

        var response = await _bus.Rollback(new RollbackToOriginalRpcEvent
        {
            ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null
        }, CancellationToken.None);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("original", await File.ReadAllTextAsync(Path.Combine(folder, "report.txt")));
        Assert.False(File.Exists(Path.Combine(folder, "report.txt" + RenameObjectHelpers.TempObjectSuffix)));
    }

    [Fact]
    public async Task Revert_encryption_puts_the_decrypted_object_back()
    {
        var folder = Directory.CreateDirectory(Path.Combine(_bucket, "quarantine", "docs")).FullName;
        await using (var encrypted = new ManagedAesFactory().CreateManagedAes().EncryptStream(new MemoryStream("top secret"u8.ToArray()), out var cleanup))
        await using (var file = File.Create(Path.Combine(folder, "report_encrypted.txt")))
        {
            await encrypted.CopyToAsync(file);
            cleanup();
        }

        await _bus.TriggeredActionStart(new TriggeredActionStartEvent
        {
            ObjectId = "f1", ObjectMetadata = JsonConvert.SerializeObject(Report), ScanMetadata = "{}", StorageMetadata = _storage, RemediationMetadata = "",
            Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null
        }, CancellationToken.None);

        Assert.Equal(RemediationResult.Success, Assert.Single(_bus.TriggeredCompleted).Result);
        Assert.Equal("top secret", await File.ReadAllTextAsync(Path.Combine(folder, "report.txt")));
        Assert.False(File.Exists(Path.Combine(folder, "report_encrypted.txt")));
    }

    private static readonly object Report = new { Id = "f1", Name = "report.txt", Path = "docs/report.txt", ScanId = "s1" };

    private string Move(string url) => JsonConvert.SerializeObject(new
    {
        ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(url), 9),
        SourceStorageMetadata = JsonConvert.SerializeObject(new { Id = "web", Name = "web", StorageType = new { ProtocolType = 3 } }),
        DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, SourceAccountMetadata = _account,
        OriginalObjectPath = "docs/report.txt", RelativeObjectName = "report.txt", IsCdrDependentAction = false
    });

    private async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, object objectMessage, string actionMetadata)
    {
        await _bus.RemediationActionStart(new RemediationActionStartEvent
        {
            ObjectId = "f1", ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage), StorageProtocolType = ProtocolType.AlibabaCloudSdk, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a1", ActionType = type, ActionMetadata = actionMetadata }
        }, CancellationToken.None);
        return Assert.Single(_bus.Completed);
    }

    private static HttpListener Serve(string content)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        listener.Start();
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            if (content == null) context.Response.StatusCode = 404;
            else await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(content));
            context.Response.Close();
        });
        return listener;
    }

    private sealed class RecordingBus(string account) : IEventBusService
    {
        public Func<RemediationActionStartEvent, CancellationToken, Task> RemediationActionStart { get; private set; }
        public Func<TriggeredActionStartEvent, CancellationToken, Task> TriggeredActionStart { get; private set; }
        public Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> Rollback { get; private set; }
        public List<RemediationActionCompletedEvent> Completed { get; } = [];
        public List<TriggeredActionCompletedEvent> TriggeredCompleted { get; } = [];

        public Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            RemediationActionStart = callbackFunction;
            return Task.CompletedTask;
        }

        public Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default)
        {
            Completed.Add(remediationActionCompletedEvent);
            return Task.CompletedTask;
        }

        public Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new()
        {
            var response = new TResponse { Result = RpcResponse.ResultType.Success };
            if (response is AccountDbQueryRpcResponse accountResponse) accountResponse.Content = JsonDocument.Parse(account).RootElement.Clone();
            return Task.FromResult(response);
        }

        public Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            TriggeredActionStart = callbackFunction;
            return Task.CompletedTask;
        }

        public Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default)
        {
            TriggeredCompleted.Add(triggeredActionCompletedEvent);
            return Task.CompletedTask;
        }

        public Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            Rollback = callbackFunction;
            return Task.CompletedTask;
        }

        public Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
