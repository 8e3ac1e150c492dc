using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Box.V2;
using Box.V2.Config;
using Box.V2.JWTAuth;
using Box.V2.Models;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.box.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations, over the Box stand-in; the bus is a recorder, but for
/// revert-encryption, which runs on the real bus (virtual host v053, made by .ci/servers.sh).
/// </summary>
public sealed class RemediationJobTests
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Environment_() => Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v053");

    private const string Enterprise = "ent-tests";
    private readonly RecordingBus _bus = new();
    private readonly BoxClient _user;
    private readonly string _storage, _account;

    public RemediationJobTests()
    {
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        Environment.SetEnvironmentVariable("BOX_STUB_ROOT", Path.Combine(Path.GetTempPath(), "box053-tests-" + Guid.NewGuid().ToString("N")));
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "box-tests-passphrase");
        var users = Path.Combine(Environment.GetEnvironmentVariable("BOX_STUB_ROOT")!, Enterprise, "users");
        Directory.CreateDirectory(users);
        File.WriteAllText(Path.Combine(users, "u1.json"), "{\"id\":\"u1\",\"type\":\"user\",\"name\":\"Alice\",\"login\":\"alice@example.com\",\"status\":\"active\"}");
        var auth = new BoxJWTAuth(new BoxConfig("app", "secret", Enterprise, "key", "pass", "kid"));
        _user = auth.UserClient(auth.UserToken("u1"), "u1");

        var aes = new ManagedAesFactory().CreateManagedAes();
        var credentials = JsonConvert.SerializeObject(new { ClientId = "app", ClientSecret = aes.EncryptUtf8ToBase64("secret"), EnterpriseId = Enterprise,
            PrivateKey = aes.EncryptUtf8ToBase64("key"), JwtPrivateKeyPassword = aes.EncryptUtf8ToBase64("pass"), JwtPublicKeyId = "kid" });
        _account = JsonConvert.SerializeObject(new { Id = "acc1", Name = "box", Description = "", Credentials = credentials, ProtocolType = 2, AutoDiscovery = false, AutodiscoveryDestinationGroupId = "" });
        _storage = JsonConvert.SerializeObject(new { Id = "st1", Name = "box", ClientId = "c", Source = "{\"UserId\":\"u1\",\"FolderPath\":\"Quarantine\"}",
            StorageType = new { ProtocolType = 2, VendorType = 2 }, AccountId = "acc1" });
        _bus.Account = _account;

        var services = new ServiceCollection();
        Program.ConfigureHost(services, new EventBusFactory());
        services.AddSingleton<IEventBusService>(_bus);
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IRemediationActionsService>().OnStarted().GetAwaiter().GetResult();
        provider.GetRequiredService<ITriggeredActionsService>().OnStarted().GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Move_uploads_the_source_object_under_the_storage_folder()
    {
        using var source = Serve("hello box");
        var metadata = JsonConvert.SerializeObject(new
        {
            ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(source.Prefixes.Single() + "report.txt"), 9),
            SourceStorageMetadata = JsonConvert.SerializeObject(new { Id = "web", Name = "web", StorageType = new { ProtocolType = 3 } }),
            DestinationStorageMetadata = _storage, DestinationAccountMetadata = _account, SourceAccountMetadata = _account,
            OriginalObjectPath = "docs/report.txt", RelativeObjectName = "report.txt", IsCdrDependentAction = false
        });

        var completed = await Run(RemediationActionType.MoveAllowed, new { Id = "f1", Name = "docs/report.txt", Path = "docs/report.txt", ScanId = "s1" }, metadata);

        Assert.Equal(RemediationResult.Success, completed.Result);
        var file = await Find("Quarantine", "docs", "report.txt");
        using var reader = new StreamReader(await _user.FilesManager.DownloadAsync(file.Id));
        Assert.Equal("hello box", await reader.ReadToEndAsync());
    }

    [Theory]
    [InlineData(RemediationActionType.Delete, false)]
    [InlineData(RemediationActionType.KeepBlocked, true)]
    public async Task Delete_removes_the_object_from_its_folder_and_keep_leaves_it(RemediationActionType type, bool stays)
    {
        var file = await _user.FilesManager.UploadAsync(new BoxFileRequest { Name = "old.txt", Parent = new BoxRequestEntity { Id = "0" } },
            new MemoryStream(Encoding.UTF8.GetBytes("x")));

        var completed = await Run(type, BoxObject(file.Id), "{\"IsCdrDependentAction\":false}");

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal(stays, (await _user.FoldersManager.GetFolderItemsAsync("0", 100)).Entries.Any(i => i.Id == file.Id));
    }

    [Fact]
    public async Task Delete_of_a_missing_object_reports_the_failure()
    {
        var completed = await Run(RemediationActionType.Delete, BoxObject("no-such-file"), "{\"IsCdrDependentAction\":false}");

        Assert.Equal(RemediationResult.Failed, completed.Result);
        Assert.Contains("Failed to delete object", completed.RemediationError.Summary);
    }

    [Fact]
    public async Task Sanitize_uploads_the_engines_sanitized_file_under_the_storage_folder()
    {
        using var engine = Serve("clean content");

        var completed = await Run(RemediationActionType.KeepSanitized, BoxObject("f-orig"), SanitizeMetadata(engine, "clean.txt"));

        Assert.Equal(RemediationResult.Success, completed.Result);
        using var reader = new StreamReader(await _user.FilesManager.DownloadAsync((await Find("Quarantine", "docs", "clean.txt")).Id));
        Assert.Equal("clean content", await reader.ReadToEndAsync());
    }

    [Fact]
    public async Task Sanitize_in_place_uploads_the_sanitized_file_as_a_new_version_of_the_taken_name()
    {
        var quarantine = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "Quarantine", Parent = new BoxRequestEntity { Id = "0" } });
        var docs = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "docs", Parent = new BoxRequestEntity { Id = quarantine.Id } });
        var original = await _user.FilesManager.UploadAsync(new BoxFileRequest { Name = "san1.txt", Parent = new BoxRequestEntity { Id = docs.Id } },
            new MemoryStream("infected"u8.ToArray()));
        using var engine = Serve("clean content");

        var completed = await Run(RemediationActionType.KeepSanitized, BoxObject(original.Id), SanitizeMetadata(engine, "san1.txt"));

        Assert.Equal(RemediationResult.Success, completed.Result);
        var file = Assert.Single((await _user.FoldersManager.GetFolderItemsAsync(docs.Id, 100)).Entries);
        using var reader = new StreamReader(await _user.FilesManager.DownloadAsync(file.Id));
        Assert.Equal((original.Id, "clean content"), (file.Id, await reader.ReadToEndAsync()));
    }

    [Fact]
    public async Task Deep_cdr_delete_removes_the_original()
    {
        var file = await Upload("old.txt", "original");

        var completed = await Run(RemediationActionType.KeptOriginal, BoxObject(file.Id),
            JsonConvert.SerializeObject(new ObjectCdrConvertedNameEventData("old.txt") { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Delete }));

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.DoesNotContain((await _user.FoldersManager.GetFolderItemsAsync("0", 100)).Entries, i => i.Id == file.Id);
    }

    [Fact]
    public async Task Rollback_removes_the_sanitized_copy_and_restores_the_original()
    {
        await Upload("old.txt", "sanitized");
        var original = await Upload("old.txt" + RenameObjectHelpers.TempObjectSuffix, "original");

        var response = await _bus.Rollback(new RollbackToOriginalRpcEvent
        {
            ObjectMetadata = JsonConvert.SerializeObject(BoxObject(original.Id)), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = _storage, AccountMetadata = _account,
            StorageProtocolType = ProtocolType.BoxSdk, TenantId = null
        }, CancellationToken.None);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        var restored = Assert.Single((await _user.FoldersManager.GetFolderItemsAsync("0", 100)).Entries);
        Assert.Equal(("old.txt", original.Id), (restored.Name, restored.Id));
    }

    [Fact]
    public async Task Revert_encryption_puts_the_decrypted_object_back()
    {
        var quarantine = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "Quarantine", Parent = new BoxRequestEntity { Id = "0" } });
        var docs = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "docs", Parent = new BoxRequestEntity { Id = quarantine.Id } });
        var encrypted = new MemoryStream();
        await using (var stream = new ManagedAesFactory().CreateManagedAes().EncryptStream(new MemoryStream("top secret"u8.ToArray()), out var cleanup))
        {
            await stream.CopyToAsync(encrypted);
            cleanup();
        }
        encrypted.Position = 0;
        await _user.FilesManager.UploadAsync(new BoxFileRequest { Name = "old_encrypted.txt", Parent = new BoxRequestEntity { Id = docs.Id } }, encrypted);
        var objectMessage = new { Id = "f2", Name = "old.txt", Path = "docs/old.txt", ScanId = "s1",
            ObjectStorageMetadata = JsonConvert.SerializeObject(new { UserId = "u1", ObjectId = "deleted-original", ParentId = docs.Id }) };

        // Through the worker's own bus service on the real bus (v053), which reads the account over RPC.
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        var completed = new TaskCompletionSource<TriggeredActionCompletedEvent>();
        await bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(_account).RootElement.Clone() }));
        await bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { completed.TrySetResult(e); return Task.CompletedTask; });
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        await services.BuildServiceProvider().GetRequiredService<ITriggeredActionsService>().OnStarted();
        var key = RemediationsEvents.TriggeredActionStartRoutingKeyPrefix + ProtocolType.BoxSdk;

        await bus.Publish(new TriggeredActionStartEvent
        {
            ObjectId = "f2", ObjectMetadata = JsonConvert.SerializeObject(objectMessage), ScanMetadata = "{}", StorageMetadata = _storage, RemediationMetadata = "",
            Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = ProtocolType.BoxSdk, TenantId = null
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key));

        Assert.Equal(RemediationResult.Success, (await completed.Task.WaitAsync(TimeSpan.FromMinutes(1))).Result);
        var restored = Assert.Single((await _user.FoldersManager.GetFolderItemsAsync(docs.Id, 100)).Entries);
        using var reader = new StreamReader(await _user.FilesManager.DownloadAsync(restored.Id));
        Assert.Equal(("old.txt", "top secret"), (restored.Name, await reader.ReadToEndAsync()));
    }

    [Fact]
    public async Task Delete_empty_folders_deletes_the_empty_one_and_keeps_the_full_one()
    {
        var empty = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "empty", Parent = new BoxRequestEntity { Id = "0" } });
        var full = await _user.FoldersManager.CreateAsync(new BoxFolderRequest { Name = "full", Parent = new BoxRequestEntity { Id = "0" } });
        await _user.FilesManager.UploadAsync(new BoxFileRequest { Name = "kept.txt", Parent = new BoxRequestEntity { Id = full.Id } }, new MemoryStream("x"u8.ToArray()));
        string Folder(BoxFolder folder) => JsonConvert.SerializeObject(new { UserId = "u1", FolderId = folder.Id }); // as 034 discovers it

        // Through the worker's own bus service on the real bus (v053).
        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        await services.BuildServiceProvider().GetRequiredService<IRemediationActionsService>().OnStarted();
        var key = RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix + ProtocolType.BoxSdk;

        var response = await bus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            StorageMetadata = _storage, AccountMetadata = _account, FolderPaths = [Folder(empty), Folder(full)], StorageProtocolType = ProtocolType.BoxSdk, TenantId = null
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key)).WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal([Folder(empty)], response.SuccessfullyDeletedFolders);
        Assert.Equal(["full"], (await _user.FoldersManager.GetFolderItemsAsync("0", 100)).Entries.Select(i => i.Name));
    }

    /// <summary>A sanitize of docs/{name} under the storage folder, the sanitized file served by the engine; as 055 sends it, with no session cookie.</summary>
    private string SanitizeMetadata(HttpListener engine, string name) => JsonConvert.SerializeObject(new ObjectSanitizationMetadata
    {
        ScanInstanceMessage = new ScanInstanceMessage { Url = engine.Prefixes.Single(), ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k" },
        ScanDataId = "d1", ObjectNameWithFolderStructure = "docs/" + name, SourceStorageMetadata = _storage, SourceAccountMetadata = _account,
        SanitizedObjectMetadata = JsonConvert.SerializeObject(new { Id = "f1s", Name = name, Path = "docs/" + name, ScanId = "s1",
            ObjectStorageMetadata = JsonConvert.SerializeObject(new { UserId = "u1" }) })
    });

    private Task<BoxFile> Upload(string name, string content) =>
        _user.FilesManager.UploadAsync(new BoxFileRequest { Name = name, Parent = new BoxRequestEntity { Id = "0" } }, new MemoryStream(Encoding.UTF8.GetBytes(content)));

    private static object BoxObject(string fileId) => new
    {
        Id = "f2", Name = "old.txt", Path = "old.txt", ScanId = "s1",
        ObjectStorageMetadata = JsonConvert.SerializeObject(new { UserId = "u1", ObjectId = fileId, ParentId = "0" })
    };

    private async Task<RemediationActionCompletedEvent> Run(RemediationActionType type, object objectMessage, string actionMetadata)
    {
        await _bus.RemediationActionStart(new RemediationActionStartEvent
        {
            ObjectId = "f1", ObjectMetadata = JsonConvert.SerializeObject(objectMessage), ScanMetadata = "{\"Id\":\"s1\"}",
            StorageMetadata = _storage, AccountMetadata = _account, StorageProtocolType = ProtocolType.BoxSdk, TenantId = null, RemediationType = 0,
            ActionDetails = new RemediationActionDetails { ActionId = "a1", ActionType = type, ActionMetadata = actionMetadata }
        }, CancellationToken.None);
        return Assert.Single(_bus.Completed);
    }

    private async Task<BoxItem> Find(params string[] path)
    {
        var id = "0";
        BoxItem item = null;
        foreach (var name in path)
        {
            item = (await _user.FoldersManager.GetFolderItemsAsync(id, 100)).Entries.Single(i => i.Name == name);
            id = item.Id;
        }
        return item;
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
            var bytes = Encoding.UTF8.GetBytes(content);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        });
        return listener;
    }

    private sealed class RecordingBus : IEventBusService
    {
        public Func<RemediationActionStartEvent, CancellationToken, Task> RemediationActionStart { get; private set; }
        public Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> Rollback { get; private set; }
        public Func<TriggeredActionStartEvent, CancellationToken, Task> TriggeredActionStart { get; private set; }
        public List<TriggeredActionCompletedEvent> TriggeredCompleted { get; } = [];
        public string Account { get; set; }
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
            if (response is ObjectIdentityDbEventRpcResponse identity) identity.ObjectIdentityId = "oid1";
            if (response is AccountDbQueryRpcResponse accountResponse) accountResponse.Content = JsonDocument.Parse(Account).RootElement.Clone();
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
