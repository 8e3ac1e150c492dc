using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdss.remediations.azureblob.service.Tests;

/// <summary>
/// The worker's remediation jobs through its own registrations on the real bus (virtual host v072, made by .ci/servers.sh),
/// over azurite and the Graph stand-in's token endpoint (.ci/env.sh); the test answers 055's identity and account look-ups.
/// </summary>
public sealed class RemediationJobTests
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Environment_() => Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v072");

    private static readonly ConcurrentDictionary<string, TaskCompletionSource<EventBusInternalMessage>> Completed = new();

    private static string Key(string prefix) => prefix + ProtocolType.AzureBlobSdk;

    private static EventBusOptions Route(string prefix) =>
        RemediationsEvents.GetDirectEventBusOptions(Key(prefix) + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, Key(prefix));

    [Fact]
    public async Task Remediations_on_azure_blob_storages()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "azureblob-tests-passphrase");
        Environment.SetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT", "0");
        var credentials = new AzureBlobCredentialsMessage
        {
            StorageAccount = "devstoreaccount1", TenantId = "local-tenant", ClientId = "local-client",
            ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("local-secret")
        };
        var account = JsonConvert.SerializeObject(new { Id = "acc", Name = "blob", Credentials = JsonConvert.SerializeObject(credentials) });

        var factory = new EventBusFactory();
        var bus = await factory.CreateEventBus(new EventBusConfig());
        await bus.Subscribe<RemediationActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.Subscribe<TriggeredActionCompletedEvent>(RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent),
            (e, _) => { Completed.GetOrAdd(e.ObjectId, _ => new()).TrySetResult(e); return Task.CompletedTask; });
        await bus.SubscribeRpc<ObjectIdentityDbRpcEvent, ObjectIdentityDbEventRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            (_, _) => Task.FromResult(new ObjectIdentityDbEventRpcResponse { Result = RpcResponse.ResultType.Success, ObjectIdentityId = "oi1" }));
        await bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            (_, _) => Task.FromResult(new AccountDbQueryRpcResponse { Result = RpcResponse.ResultType.Success, Content = JsonDocument.Parse(account).RootElement.Clone() }));

        var services = new ServiceCollection();
        Program.ConfigureHost(services, factory);
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<IRemediationActionsService>().OnStarted();
        await provider.GetRequiredService<ITriggeredActionsService>().OnStarted();

        var clients = provider.GetRequiredService<IAzureBlobClientFactory>();
        var (sourceName, quarantineName) = ($"h4s{Guid.NewGuid():N}", $"h4q{Guid.NewGuid():N}");
        var source = clients.GetBlobContainerClient(credentials, sourceName);
        var quarantine = clients.GetBlobContainerClient(credentials, quarantineName);
        await source.CreateAsync();
        await quarantine.CreateAsync();
        string Storage(string id, string container) => JsonConvert.SerializeObject(new
            { Id = id, Name = id, ClientId = "c", Source = JsonConvert.SerializeObject(new { Container = container }), StorageType = new { ProtocolType = ProtocolType.AzureBlobSdk }, AccountId = "acc" });
        var sourceStorage = Storage("src", sourceName);
        var quarantineStorage = Storage("qua", quarantineName);
        string Object(string id, string path) => JsonConvert.SerializeObject(new { Id = id, Name = path.Split('/').Last(), Path = $"{sourceName}/{path}", ScanId = "s1" });
        async Task Put(BlobContainerClient container, string name, string content) => await container.GetBlobClient(name).UploadAsync(BinaryData.FromString(content), overwrite: true);
        async Task<string?> Read(BlobContainerClient container, string name) =>
            await container.GetBlobClient(name).ExistsAsync() ? (await container.GetBlobClient(name).DownloadContentAsync()).Value.Content.ToString() : null;

        async Task<RemediationActionCompletedEvent> Run(string id, RemediationActionType type, string storage, string objectMetadata, object actionMetadata)
        {
            await bus.Publish(new RemediationActionStartEvent
            {
                ObjectId = id, ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = storage, AccountMetadata = account, ObjectMetadata = objectMetadata,
                StorageProtocolType = ProtocolType.AzureBlobSdk, TenantId = null, RemediationType = 0,
                ActionDetails = new RemediationActionDetails { ActionId = "a-" + id, ActionType = type, ActionMetadata = actionMetadata as string ?? JsonConvert.SerializeObject(actionMetadata) }
            }, Route(RemediationsEvents.RemediationActionStartRoutingKeyPrefix));
            return (RemediationActionCompletedEvent)await Completed.GetOrAdd(id, _ => new()).Task.WaitAsync(TimeSpan.FromMinutes(1));
        }

        // A keep leaves the object in place.
        await Put(source, "docs/clean.txt", "clean");
        Assert.Equal(RemediationResult.Success, (await Run("keep", RemediationActionType.KeepBlocked, sourceStorage, Object("keep", "docs/clean.txt"), new { IsCdrDependentAction = false })).Result);
        Assert.Equal("clean", await Read(source, "docs/clean.txt"));

        // A blocked move to a quarantine storage: the source's download link and the blob's name in its container from its
        // get-object-information route, the copy under that name in the quarantine container.
        await Put(source, "docs/eicar.com", "infected");
        var information = await bus.PublishRpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(new GetObjectInformationRpcEvent
        {
            ObjectMetadata = Object("move", "docs/eicar.com"), StorageMetadata = sourceStorage, AccountMetadata = account, StorageProtocolType = ProtocolType.AzureBlobSdk, TenantId = null
        }, Route(RemediationsEvents.GetObjectInformationRoutingKeyPrefix));
        Assert.Equal(RpcResponse.ResultType.Success, information.Result);
        var moved = await Run("move", RemediationActionType.MoveBlocked, quarantineStorage,
            JsonConvert.SerializeObject(new { Id = "move", Name = information.ObjectNameWithFolderStructure, Path = $"{sourceName}/docs/eicar.com", ScanId = "s1" }), new
        {
            ObjectDownloadInformation = information.DownloadObjectInformation, SourceStorageMetadata = sourceStorage, SourceAccountMetadata = account, DestinationStorageMetadata = quarantineStorage,
            DestinationAccountMetadata = account, OriginalObjectPath = $"{sourceName}/docs/eicar.com", RelativeObjectName = "eicar.com", IsCdrDependentAction = false
        });
        Assert.Equal(RemediationResult.Success, moved.Result);
        Assert.Equal("infected", await Read(quarantine, "docs/eicar.com"));

        // A delete removes the object; a missing object is reported failed.
        Assert.Equal(RemediationResult.Success, (await Run("delete", RemediationActionType.Delete, sourceStorage, Object("delete", "docs/eicar.com"), new { IsCdrDependentAction = false })).Result);
        Assert.Null(await Read(source, "docs/eicar.com"));
        var missing = await Run("missing", RemediationActionType.Delete, sourceStorage, Object("missing", "docs/eicar.com"), new { IsCdrDependentAction = false });
        Assert.Equal(RemediationResult.Failed, missing.Result);
        Assert.Contains("not found", missing.RemediationError.Summary + missing.RemediationError.Details);

        // Tagging writes blob index tags.
        var tagged = await Run("tag", RemediationActionType.Tagging, sourceStorage, Object("tag", "docs/clean.txt"), new
        {
            Timestamp = "2026-01-01", ScanInstanceResultI = 0, ResultI = 0, BlockedReason = "",
            TaggingConfigMessage = new { FileTags = new[] { new { ObjectTagKey = new { DefaultName = "Id", CustomName = "mdss-id" }, CustomValues = Array.Empty<object>(), TagType = TagType.ObjectIdentity, IsEnabled = true } } }
        });
        Assert.Equal(RemediationResult.Success, tagged.Result);
        Assert.Equal("tag", (await source.GetBlobClient("docs/clean.txt").GetTagsAsync()).Value.Tags["mdss-id"]);

        // Sanitize uploads the engine's sanitized file beside the original.
        using (var engine = Serve("sanitized content"))
        {
            var sanitized = await Run("sanitize", RemediationActionType.KeepSanitized, sourceStorage, Object("sanitize", "docs/clean.txt"), new
            {
                ScanInstanceMessage = new { Url = engine.Prefixes.Single(), ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k", MdCoreSessionCookie = "session_id=s1" }, ScanDataId = "d1",
                SanitizedObjectMetadata = JsonConvert.SerializeObject(new { Id = "f1s", Name = "sanitized_clean.txt", Path = $"{sourceName}/docs/sanitized_clean.txt", ScanId = "s1" }),
                ObjectNameWithFolderStructure = "docs/sanitized_clean.txt", SourceStorageMetadata = sourceStorage, SourceAccountMetadata = account
            });
            Assert.Equal(RemediationResult.Success, sanitized.Result);
            Assert.Equal("sanitized content", await Read(source, "docs/sanitized_clean.txt"));
        }

        // Deep CDR encrypt replaces the original by its encrypted copy; reverting the encryption puts it back.
        await Put(source, "docs/report.txt", "original");
        var encrypted = await Run("encrypt", RemediationActionType.KeptOriginal, sourceStorage, Object("encrypt", "docs/report.txt"),
            new ObjectCdrConvertedNameEventData("report.txt") { DeepCdrObjectHandlingType = DeepCdrObjectHandlingType.Encrypt });
        Assert.Equal(RemediationResult.Success, encrypted.Result);
        Assert.Null(await Read(source, "docs/report.txt"));
        Assert.NotEqual("original", await Read(source, "docs/report_encrypted.txt"));
        await bus.Publish(new TriggeredActionStartEvent
        {
            ObjectId = "revert", ObjectMetadata = Object("revert", "docs/report.txt"), ScanMetadata = "{}", StorageMetadata = sourceStorage, RemediationMetadata = "",
            Action = ObjectTriggeredActionType.RevertEncryption, StorageProtocolType = ProtocolType.AzureBlobSdk, TenantId = null
        }, Route(RemediationsEvents.TriggeredActionStartRoutingKeyPrefix));
        Assert.Equal(RemediationResult.Success, ((TriggeredActionCompletedEvent)await Completed.GetOrAdd("revert", _ => new()).Task.WaitAsync(TimeSpan.FromMinutes(1))).Result);
        Assert.Equal("original", await Read(source, "docs/report.txt"));
        Assert.Null(await Read(source, "docs/report_encrypted.txt"));

        // A rollback on the source removes the sanitized copy and renames the kept original back.
        await Put(source, "docs/report.txt" + RenameObjectHelpers.TempObjectSuffix, "kept original");
        var rollback = await bus.PublishRpc<RollbackToOriginalRpcEvent, RollbackToOriginalRpcResponse>(new RollbackToOriginalRpcEvent
        {
            ObjectMetadata = Object("rollback", "docs/report.txt"), ScanMetadata = "{\"Id\":\"s1\"}", StorageMetadata = sourceStorage, AccountMetadata = account,
            StorageProtocolType = ProtocolType.AzureBlobSdk, TenantId = null
        }, Route("rollback_action_source_start_"));
        Assert.Equal(RpcResponse.ResultType.Success, rollback.Result);
        Assert.Equal("kept original", await Read(source, "docs/report.txt"));
        Assert.Null(await Read(source, "docs/report.txt" + RenameObjectHelpers.TempObjectSuffix));

        // Of the listed folders, the one with nothing but its marker is deleted: the marker as listed, "empty/" (the SDK's default client trims that slash).
        var markers = clients.GetBlobServiceClient(credentials.ToAzureBlobCredentials(), new BlobClientOptions { TrimBlobNameSlashes = false }).GetBlobContainerClient(sourceName);
        await Put(markers, "empty/", "");
        var folders = await bus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            StorageMetadata = sourceStorage, AccountMetadata = account, FolderPaths = [$"{sourceName}/empty", $"{sourceName}/docs"], StorageProtocolType = ProtocolType.AzureBlobSdk, TenantId = null
        }, Route(RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix));
        Assert.Equal([$"{sourceName}/empty"], folders.SuccessfullyDeletedFolders);
        Assert.Null(await Read(markers, "empty/"));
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
}
