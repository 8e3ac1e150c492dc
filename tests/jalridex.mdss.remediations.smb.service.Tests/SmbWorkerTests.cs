using System.Net;
using System.Net.Sockets;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.remediations.smb.service.Tests;

public sealed class SmbWorkerTests(WorkerFixture fixture) : IClassFixture<WorkerFixture>
{
    private static ISmbFileClient Share() => new SmbClientFactory(new ManagedAesFactory(), new FileApi(), new SmbApiRetryPolicyFactory()).CreateSmbFileClient(new SmbCompatibleStorage
    {
        StorageCredentials = new SmbCredentials { Server = "127.0.0.1", User = "root", Password = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("mdss") },
        Source = new SmbSource { SharePath = "mdss" }
    });

    private static async Task<ObjectMessage> PutFile(string path, string content = "payload")
    {
        if (content != null) await Share().UploadFile(path, new MemoryStream(Encoding.UTF8.GetBytes(content)));
        return new ObjectMessage { Id = Guid.NewGuid().ToString("N"), Name = path.Split('/').Last(), Path = path, Hash = "h", ScanId = "scan-1", LastModified = DateTime.UtcNow };
    }

    private static async Task<string> Read(string path) => await new StreamReader(await Share().GetStream(path)).ReadToEndAsync();

    private static async Task<bool> Exists(string path)
    {
        try { await Share().GetFile(path); return true; }
        catch (SmbException) { return false; }
    }

    private Task<GetObjectInformationResponse> ObjectInformation(ObjectMessage objectMessage) =>
        fixture.Rpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(new GetObjectInformationRpcEvent
        {
            TenantId = null, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), StorageMetadata = WorkerFixture.Storage("mdss"),
            AccountMetadata = WorkerFixture.Account, StorageProtocolType = ProtocolType.Smb
        }, RemediationsEvents.GetObjectInformationRoutingKeyPrefix);

    [Fact]
    public async Task Object_information_names_the_file_on_the_share()
    {
        var folder = $"t{Guid.NewGuid():N}";
        var objectMessage = await PutFile($"{folder}/info.txt");

        var response = await ObjectInformation(objectMessage);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal(DownloadProtocol.Grpc, response.DownloadObjectInformation.Protocol);
        Assert.Equal($"{folder}/info.txt", response.ObjectNameWithFolderStructure);
    }

    [Theory]
    [InlineData(RemediationActionType.MoveAllowed)]
    [InlineData(RemediationActionType.MovedDiscovered)]
    public async Task Move_copies_the_file_into_the_destination_folder(RemediationActionType type)
    {
        var folder = $"t{Guid.NewGuid():N}";
        var objectMessage = await PutFile($"{folder}/move.txt", "moved content");
        var download = new GrpcDownloadObjectInformation(objectMessage.Path, WorkerFixture.Credentials, """{"SharePath":"mdss"}""");
        var metadata = JsonParser<object>.Serialize(new
        {
            ObjectDownloadInformation = download, SourceStorageMetadata = WorkerFixture.Storage("mdss"), DestinationStorageMetadata = WorkerFixture.Storage($"mdss/{folder}/moved"),
            OriginalObjectPath = objectMessage.Path, RelativeObjectName = objectMessage.Name, DestinationAccountMetadata = WorkerFixture.Account,
            SourceAccountMetadata = WorkerFixture.Account, IsCdrDependentAction = false
        });

        var completed = await fixture.Run(type, metadata, WorkerFixture.Storage($"mdss/{folder}/moved"), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("moved content", await Read($"{folder}/moved/move.txt"));
    }

    [Theory]
    [InlineData(RemediationActionType.Delete, false)]
    [InlineData(RemediationActionType.KeepBlocked, true)]
    public async Task Delete_removes_the_file_and_keep_leaves_it(RemediationActionType type, bool stays)
    {
        var objectMessage = await PutFile($"t{Guid.NewGuid():N}/delete.txt");

        var completed = await fixture.Run(type, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage("mdss"), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal(stays, await Exists(objectMessage.Path));
    }

    [Fact]
    public async Task Delete_finds_a_file_by_its_path_under_the_share_paths_folder()
    {
        var folder = $"t{Guid.NewGuid():N}";
        var onShare = await PutFile($"{folder}/sub/delete.txt");
        var discovered = new ObjectMessage { Id = onShare.Id, Name = onShare.Name, Path = "sub/delete.txt", Hash = "h", ScanId = "scan-1", LastModified = onShare.LastModified };

        var completed = await fixture.Run(RemediationActionType.Delete, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage($"mdss/{folder}"), discovered);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(await Exists(onShare.Path));
    }

    [Fact]
    public async Task Delete_of_a_missing_file_reports_the_failure()
    {
        var objectMessage = await PutFile($"t{Guid.NewGuid():N}/missing.txt", null);

        var completed = await fixture.Run(RemediationActionType.Delete, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage("mdss"), objectMessage);

        Assert.Equal(RemediationResult.Error, completed.Result);
        Assert.Contains("Delete of", completed.RemediationError.Summary);
    }

    [Fact]
    public async Task Delete_empty_folders_deletes_the_empty_one_and_keeps_the_full_one()
    {
        var folder = $"t{Guid.NewGuid():N}";
        await PutFile($"{folder}/empty/gone.txt");
        await Share().DeleteFile($"{folder}/empty/gone.txt");
        await PutFile($"{folder}/full/kept.txt");

        var response = await fixture.Rpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            TenantId = null, StorageMetadata = WorkerFixture.Storage($"mdss/{folder}"), AccountMetadata = WorkerFixture.Account, FolderPaths = ["empty", "full"], StorageProtocolType = ProtocolType.Smb
        }, RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix).WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(["empty"], response.SuccessfullyDeletedFolders);
        Assert.Equal(SMBLibrary.NTStatus.STATUS_OBJECT_NAME_NOT_FOUND, (await Assert.ThrowsAsync<SmbException>(() => Share().GetFile($"{folder}/empty"))).Status);
        Assert.True(await Exists($"{folder}/full/kept.txt"));
    }

    [Fact]
    public async Task Rollback_removes_the_sanitized_copy_and_renames_the_original_back()
    {
        var folder = $"t{Guid.NewGuid():N}";
        var objectMessage = await PutFile($"{folder}/doc.txt", "sanitized");
        await PutFile($"{folder}/doc.txt" + RenameObjectHelpers.TempObjectSuffix, "original");

        var response = await fixture.Rpc<RollbackToOriginalRpcEvent, RollbackToOriginalRpcResponse>(new RollbackToOriginalRpcEvent
        {
            TenantId = null, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), ScanMetadata = JsonParser<ScanMessage>.Serialize(new ScanMessage("scan-1", ScanTypeMessage.Instant)),
            StorageMetadata = WorkerFixture.Storage("mdss"), AccountMetadata = WorkerFixture.Account, StorageProtocolType = ProtocolType.Smb
        }, "rollback_action_source_start_");

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("original", await Read($"{folder}/doc.txt"));
    }

    [Fact]
    public async Task Sanitize_uploads_the_engines_sanitized_file_and_links_its_identity_to_the_original()
    {
        var objectMessage = await PutFile($"t{Guid.NewGuid():N}/doc.txt", "original");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var engine = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        engine.Start();
        _ = Task.Run(async () =>
        {
            var context = await engine.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("sanitized"));
            context.Response.Close();
        });
        var metadata = JsonParser<ObjectSanitizationMetadata>.Serialize(new ObjectSanitizationMetadata
        {
            ScanInstanceMessage = new ScanInstanceMessage { Url = $"http://127.0.0.1:{port}", ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k" },
            ScanDataId = "d1", ObjectNameWithFolderStructure = objectMessage.Path, SanitizedObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage),
            SourceStorageMetadata = WorkerFixture.Storage("mdss"), SourceAccountMetadata = WorkerFixture.Account
        });

        var completed = await fixture.Run(RemediationActionType.KeepSanitized, metadata, WorkerFixture.Storage("mdss"), objectMessage);

        Assert.Equal((RemediationResult.Success, "sanitized"), (completed.Result, await Read(objectMessage.Path)));
        Assert.Contains(fixture.IdentityRequests, e => e.ObjectIdentityDbEventType == ObjectIdentityDbEventType.Create && e.ObjectIdentityDbRpc.Contains("oi-1"));
    }
}
