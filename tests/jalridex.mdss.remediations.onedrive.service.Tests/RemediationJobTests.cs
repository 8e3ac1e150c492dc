using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.onedrive.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations, against the Graph stand-in (.ci/servers.sh, .ci/env.sh);
/// the bus is a recorder, but for the folder deletion, which runs on the real bus (virtual host v054, made by .ci/servers.sh).
/// </summary>
public sealed class RemediationJobTests
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Environment_() => Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v054");

    private const string User = "remediation-tests@local.test";
    private readonly RecordingBus _bus;
    private readonly string _drive = Path.Combine(AppContext.BaseDirectory, "../../../../../.local/graph", User);
    private readonly string _storage, _account;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        Directory.CreateDirectory(_drive);
        var aes = new ManagedAesFactory().CreateManagedAes();
        _account = JsonConvert.SerializeObject(new { Id = "acc", Name = "od", Description = "", ProtocolType = 1, AutoDiscovery = false, AutodiscoveryDestinationGroupId = "",
            Credentials = JsonConvert.SerializeObject(new { TenantId = "local-tenant", ClientId = "local-client", ClientSecret = aes.EncryptUtf8ToBase64("local-secret") }) });
        _storage = JsonConvert.SerializeObject(new { Id = "st", Name = "onedrive", ClientId = "c", Source = "{}", StorageType = new { ProtocolType = 1, VendorType = 1 }, AccountId = "acc" });
        _bus = new RecordingBus(_account);

        var services = new ServiceCollection();
        Program.ConfigureHost(services, new EventBusFactory());
        services.AddSingleton<IEventBusService>(_bus);
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IRemediationActionsService>().OnStarted().GetAwaiter().GetResult();
        provider.GetRequiredService<ITriggeredActionsService>().OnStarted().GetAwaiter().GetResult();
    }

    [Theory]
    [InlineData("")]
    [InlineData("/docs/eicar")] // named as 055 names it with KeepFolderStructure on: the folders are made in the drive
    public async Task Move_uploads_the_source_object_to_the_users_drive(string folders)
    {
        var name = Guid.NewGuid().ToString("N") + folders + ".txt";
        using var source = Serve("hello drive");
        var metadata = JsonConvert.SerializeObject(new
        {
            ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(source.Prefixes.Single() + name), 11),
            SourceStorageMetadata = JsonConvert.SerializeObject(new { Id = "web", Name = "web", StorageType = new { ProtocolType = 3 } }),
            DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, SourceAccountMetadata = _account,
            OriginalObjectPath = name, RelativeObjectName = name, IsCdrDependentAction = false, DestinationUserId = User
        });

        var completed = await Run(RemediationActionType.MoveAllowed, new { Id = "f1", Name = name, Path = name, ScanId = "s1" }, metadata);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("hello drive", await File.ReadAllTextAsync(Path.Combine(_drive, name)));
    }

    [Theory]
    [InlineData(RemediationActionType.Delete, false)]
    [InlineData(RemediationActionType.KeepAllowed, true)]
    public async Task Delete_removes_the_drive_item_and_keep_leaves_it(RemediationActionType type, bool stays)
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        await File.WriteAllTextAsync(Path.Combine(_drive, name), "x");

        var completed = await Run(type, DriveObject(name), "{\"IsCdrDependentAction\":false}");

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal(stays, File.Exists(Path.Combine(_drive, name)));
    }

    [Fact]
    public async Task Delete_of_a_missing_object_reports_the_failure()
    {
        var completed = await Delete("no-such-file.txt");

        Assert.Equal(RemediationResult.Failed, completed.Result);
        Assert.Contains("Failed to delete object", completed.RemediationError.Summary);
    }

    [Fact]
    public async Task Sanitize_uploads_the_engines_sanitized_file_beside_the_original()
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        using var engine = Serve("clean content");
        var metadata = JsonConvert.SerializeObject(new ObjectSanitizationMetadata
        {
            ScanInstanceMessage = new ScanInstanceMessage { Url = engine.Prefixes.Single(), ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k", MdCoreSessionCookie = "session_id=s1" },
            ScanDataId = "d1", SanitizedObjectMetadata = JsonConvert.SerializeObject(DriveObject("clean-" + name)), ObjectNameWithFolderStructure = "clean-" + name,
            SourceStorageMetadata = _storage, SourceAccountMetadata = _account
        });

        var completed = await Run(RemediationActionType.KeepSanitized, DriveObject(name), metadata);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("clean content", await File.ReadAllTextAsync(Path.Combine(_drive, "clean-" + name)));
    }

    [Fact]
    public async Task Deep_cdr_delete_removes_the_original()
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        await File.WriteAllTextAsync(Path.Combine(_drive, name), "original");

        var completed = await Run(RemediationActionType.KeptOriginal, DriveObject(name),
            JsonConvert.SerializeObject(new ObjectCdrConvertedNameEventData(name) { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Delete }));

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(File.Exists(Path.Combine(_drive, name)));
    }

    [Fact]
    public async Task Rollback_removes_the_sanitized_copy_and_restores_the_original()
    {
        var name = Guid.NewGuid().ToString("N") + ".txt";
        await File.WriteAllTextAsync(Path.Combine(_drive, name), "sanitized");
        await File.WriteAllTextAsync(Path.Combine(_drive, name + RenameObjectHelpers.TempObjectSuffix), "original");

        var response = await _bus.Rollback(new RollbackToOriginalRpcEvent
        {
            ObjectMetadata = JsonConvert.SerializeObject(DriveObject(name)), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            StorageProtocolType = ProtocolType.GraphSdk, TenantId = null
        }, CancellationToken.None);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("original", await File.ReadAllTextAsync(Path.Combine(_drive, name)));
        Assert.False(File.Exists(Path.Combine(_drive, name + RenameObjectHelpers.TempObjectSuffix)));
    }

    [Fact]
    public async Task Revert_encryption_puts_the_decrypted_object_back()
    {
        var folder = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(_drive, folder));
        await using (var encrypted = new ManagedAesFactory().CreateManagedAes().EncryptStream(new MemoryStream("top secret"u8.ToArray()), out var cleanup))
        await using (var file = File.Create(Path.Combine(_drive, folder, "doc_encrypted.txt")))
        {
            await encrypted.CopyToAsync(file);
            cleanup();
        }
        var objectMessage = new { Id = "f1", Name = "doc.txt", Path = $"/drives/{User}/root:/{folder}/doc.txt", ScanId = "s1",
            ObjectStorageMetadata = JsonConvert.SerializeObject(new { UserId = User, DriveId = User, DriveItemId = "deleted-original" }) };

        await _bus.TriggeredActionStart(new TriggeredActionStartEvent
        {
            ObjectId = "f1", ObjectMetadata = JsonConvert.SerializeObject(objectMessage), ScanMetadata = "{}", StorageMetadata = _storage, RemediationMetadata = "",
            Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = ProtocolType.GraphSdk, TenantId = null
        }, CancellationToken.None);

        Assert.Equal(RemediationResult.Success, Assert.Single(_bus.TriggeredCompleted).Result);
        Assert.Equal("top secret", await File.ReadAllTextAsync(Path.Combine(_drive, folder, "doc.txt")));
        Assert.False(File.Exists(Path.Combine(_drive, folder, "doc_encrypted.txt")));
    }

    [Fact]
    public async Task Delete_empty_folders_deletes_the_empty_one_and_keeps_the_full_one()
    {
        var folder = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(_drive, folder, "empty"));
        await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(Path.Combine(_drive, folder, "full")).FullName, "kept.txt"), "x");
        string Folder(string name) => JsonConvert.SerializeObject(new { DriveId = User, OwnerId = User, FolderId = Id($"{folder}/{name}"), ODataType = "#microsoft.graph.user" }); // as 036 discovers it

        // Through the worker's own bus service on the real bus (v054).
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        await services.BuildServiceProvider().GetRequiredService<IRemediationActionsService>().OnStarted();
        var key = RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix + ProtocolType.GraphSdk;

        var response = await bus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            StorageMetadata = _storage, AccountMetadata = _account, FolderPaths = [Folder("empty"), Folder("full")], StorageProtocolType = ProtocolType.GraphSdk, TenantId = null
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key)).WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal([Folder("empty")], response.SuccessfullyDeletedFolders);
        Assert.Equal([Path.Combine(_drive, folder, "full")], Directory.GetDirectories(Path.Combine(_drive, folder)));
    }

    private static string Id(string path) => Convert.ToBase64String(Encoding.UTF8.GetBytes(path)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private Task<RemediationActionCompletedEvent> Delete(string path) => Run(RemediationActionType.Delete, DriveObject(path), "{\"IsCdrDependentAction\":false}");

    private static object DriveObject(string path) => new
    {
        Id = "f1", Name = path, Path = path, ScanId = "s1",
        ObjectStorageMetadata = JsonConvert.SerializeObject(new
        {
            UserId = User, DriveId = User, ODataType = "microsoft.graph.user",
            DriveItemId = Id(path)
        })
    };

    private async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, object objectMessage, string actionMetadata)
    {
        await _bus.RemediationActionStart(new RemediationActionStartEvent
        {
            ObjectId = "f1", ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            ObjectMetadata = JsonConvert.SerializeObject(objectMessage), StorageProtocolType = ProtocolType.GraphSdk, TenantId = null, RemediationType = 0,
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
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(content));
            context.Response.Close();
        });
        return listener;
    }

    private sealed class RecordingBus(string account) : IEventBusService
    {
        public Func<RemediationActionStartEvent, CancellationToken, Task> RemediationActionStart { get; private set; }
        public Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> Rollback { get; private set; }
        public Func<TriggeredActionStartEvent, CancellationToken, Task> TriggeredActionStart { get; private set; }
        public List<TriggeredActionCompletedEvent> TriggeredCompleted { get; } = [];
        public List<RemediationActionCompletedEvent> Completed { get; } = [];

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
