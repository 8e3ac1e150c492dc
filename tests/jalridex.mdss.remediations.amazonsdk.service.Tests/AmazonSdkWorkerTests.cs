using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.remediations.amazonsdk.service.Tests;

public sealed class AmazonSdkWorkerTests(WorkerFixture fixture) : IClassFixture<WorkerFixture>
{
    private static readonly AmazonS3Client S3 = new(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = "http://127.0.0.1:5000", ForcePathStyle = true });

    private static async Task<(string Bucket, ObjectMessage Object)> PutObject(string key, string content = "payload")
    {
        var bucket = $"b{Guid.NewGuid():N}";
        await S3.PutBucketAsync(bucket);
        if (content != null) await S3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = content });
        var name = key.Split('/').Last();
        return (bucket, new ObjectMessage { Id = Guid.NewGuid().ToString("N"), Name = name, Path = key, Hash = "h", ScanId = "scan-1", LastModified = DateTime.UtcNow });
    }

    private static async Task<string> Read(string bucket, string key)
    {
        using var response = await S3.GetObjectAsync(bucket, key);
        return await new StreamReader(response.ResponseStream).ReadToEndAsync();
    }

    private static async Task<bool> Exists(string bucket, string key) =>
        (await S3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket, Prefix = key })).S3Objects?.Any(o => o.Key == key) == true;

    private Task<GetObjectInformationResponse> ObjectInformation(string bucket, ObjectMessage objectMessage, string folder = null) =>
        fixture.Rpc<GetObjectInformationRpcEvent, GetObjectInformationResponse>(new GetObjectInformationRpcEvent
        {
            TenantId = null, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), StorageMetadata = WorkerFixture.Storage(bucket, folder),
            AccountMetadata = WorkerFixture.Account, StorageProtocolType = ProtocolType.AwsSdk
        }, RemediationsEvents.GetObjectInformationRoutingKeyPrefix);

    [Fact]
    public async Task Object_information_is_a_download_link_to_the_object_and_its_path_in_the_storage_folder()
    {
        var (bucket, objectMessage) = await PutObject("in/docs/info.txt", "info");

        var response = await ObjectInformation(bucket, objectMessage, "in");

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal(DownloadProtocol.Rest, response.DownloadObjectInformation.Protocol);
        Assert.Equal("docs/info.txt", response.ObjectNameWithFolderStructure);
    }

    [Theory]
    [InlineData(RemediationActionType.MoveAllowed)]
    [InlineData(RemediationActionType.MovedDiscovered)]
    public async Task Move_copies_the_object_into_the_destination_folder_and_the_post_process_deletes_the_original(RemediationActionType type)
    {
        var (bucket, objectMessage) = await PutObject("in/move.txt", "moved content");
        var destination = $"d{Guid.NewGuid():N}";
        await S3.PutBucketAsync(destination);
        var presigned = S3.GetPreSignedURL(new GetPreSignedUrlRequest { BucketName = bucket, Key = "in/move.txt", Expires = DateTime.UtcNow.AddHours(1), Protocol = Protocol.HTTP });
        var metadata = JsonParser<object>.Serialize(new
        {
            ObjectDownloadInformation = new RestDownloadObjectInformation(new Uri(presigned)), SourceStorageMetadata = WorkerFixture.Storage(bucket),
            DestinationStorageMetadata = WorkerFixture.Storage(destination, "moved"), OriginalObjectPath = objectMessage.Path, RelativeObjectName = objectMessage.Name,
            DestinationAccountMetadata = WorkerFixture.Account, SourceAccountMetadata = WorkerFixture.Account, IsCdrDependentAction = false
        });

        var completed = await fixture.Run(type, metadata, WorkerFixture.Storage(destination, "moved"), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("moved content", await Read(destination, "moved/move.txt"));
        var postProcess = await fixture.Rpc<RemediationActionPostProcessRpcEvent, RemediationActionPostProcessRpcResponse>(new RemediationActionPostProcessRpcEvent
        {
            TenantId = null, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), StorageMetadata = WorkerFixture.Storage(bucket),
            ScanMetadata = "{}", Action = type, ShouldDeleteMovedFile = true
        }, RemediationsEvents.RemediationActionPostProcessRoutingKeyPrefix);
        Assert.Equal(PostProcessRemediationResult.Success, postProcess.PostProcessResult.Result);
        Assert.False(await Exists(bucket, "in/move.txt"));
    }

    [Fact]
    public async Task Delete_removes_the_object()
    {
        var (bucket, objectMessage) = await PutObject("in/delete.txt");

        var completed = await fixture.Run(RemediationActionType.Delete, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage(bucket), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.False(await Exists(bucket, "in/delete.txt"));
    }

    [Fact]
    public async Task Delete_of_a_missing_object_reports_the_failure()
    {
        var (bucket, objectMessage) = await PutObject("in/missing.txt", null);

        var completed = await fixture.Run(RemediationActionType.Delete, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage(bucket), objectMessage);

        Assert.Equal(RemediationResult.Error, completed.Result);
        Assert.Contains("NotFound", completed.RemediationError.Summary);
    }

    [Fact]
    public async Task Account_whose_credentials_could_not_be_decrypted_ends_the_action_in_error()
    {
        var (bucket, objectMessage) = await PutObject("in/kept.txt");
        var account = JsonParser<AccountMessage>.Deserialize(WorkerFixture.Account);
        account.Credentials = null;

        var completed = await fixture.Run(RemediationActionType.Delete, JsonParser<FileDeleteMetadata>.Serialize(new(false)), WorkerFixture.Storage(bucket), objectMessage, JsonParser<AccountMessage>.Serialize(account));

        Assert.Equal(RemediationResult.Error, completed.Result);
        Assert.True(await Exists(bucket, "in/kept.txt"));
    }

    [Fact]
    public async Task Sanitize_uploads_the_engines_sanitized_file_over_the_object()
    {
        var (bucket, objectMessage) = await PutObject("in/doc.txt", "original");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var engine = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        engine.Start();
        _ = Task.Run(async () =>
        {
            var context = await engine.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath == "/file/converted/d1" ? "sanitized" : ""));
            context.Response.Close();
        });
        var metadata = JsonParser<ObjectSanitizationMetadata>.Serialize(new ObjectSanitizationMetadata
        {
            ScanInstanceMessage = new ScanInstanceMessage { Url = $"http://127.0.0.1:{port}", ScanInstanceType = ScanInstanceType.MdCore, ApiKey = "k", MdCoreSessionCookie = "session_id=s1" },
            ScanDataId = "d1", ObjectNameWithFolderStructure = "in/doc.txt", SanitizedObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage),
            SourceStorageMetadata = WorkerFixture.Storage(bucket), SourceAccountMetadata = WorkerFixture.Account
        });

        var completed = await fixture.Run(RemediationActionType.KeepSanitized, metadata, WorkerFixture.Storage(bucket), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        Assert.Equal("sanitized", await Read(bucket, "in/doc.txt"));
    }

    [Fact]
    public async Task Rollback_removes_the_sanitized_copy_and_restores_the_original()
    {
        var (bucket, objectMessage) = await PutObject("in/doc.txt", "sanitized");
        await S3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "in/doc.txt" + RenameObjectHelpers.TempObjectSuffix, ContentBody = "original" });

        var response = await fixture.Rpc<RollbackToOriginalRpcEvent, RollbackToOriginalRpcResponse>(new RollbackToOriginalRpcEvent
        {
            TenantId = null, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), ScanMetadata = JsonParser<ScanMessage>.Serialize(new ScanMessage("scan-1", ScanTypeMessage.Instant)),
            StorageMetadata = WorkerFixture.Storage(bucket), AccountMetadata = WorkerFixture.Account, StorageProtocolType = ProtocolType.AwsSdk
        }, "rollback_action_source_start_");

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("original", await Read(bucket, "in/doc.txt"));
        Assert.False(await Exists(bucket, "in/doc.txt" + RenameObjectHelpers.TempObjectSuffix));
    }

    [Fact]
    public async Task Delete_empty_folders_deletes_only_the_empty_ones()
    {
        var (bucket, _) = await PutObject("full/kept.txt");
        await S3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "empty/", ContentBody = "" });

        var response = await fixture.Rpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(new DeleteFoldersSpecificEvent
        {
            TenantId = null, StorageMetadata = WorkerFixture.Storage(bucket), AccountMetadata = WorkerFixture.Account,
            FolderPaths = ["empty", "full"], StorageProtocolType = ProtocolType.AwsSdk
        }, RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix);

        Assert.Equal(["empty"], response.SuccessfullyDeletedFolders);
        Assert.False(await Exists(bucket, "empty/"));
    }

    [Fact]
    public async Task Revert_encryption_puts_the_decrypted_object_back()
    {
        var (bucket, objectMessage) = await PutObject("in/secret.txt", null);
        using var plain = new MemoryStream("top secret"u8.ToArray());
        await using var encrypted = new ManagedAesFactory().CreateManagedAes().EncryptStream(plain, out var cleanup);
        var bytes = new MemoryStream();
        await encrypted.CopyToAsync(bytes);
        cleanup();
        bytes.Position = 0;
        await S3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "in/secret_encrypted.txt", InputStream = bytes });
        var completed = fixture.TriggeredCompleted.GetOrAdd(objectMessage.Id, _ => new());
        var key = $"{RemediationsEvents.TriggeredActionStartRoutingKeyPrefix}{ProtocolType.AwsSdk}";

        await fixture.Bus.Publish(new TriggeredActionStartEvent
        {
            TenantId = null, ObjectId = objectMessage.Id, ObjectMetadata = JsonParser<ObjectMessage>.Serialize(objectMessage), ScanMetadata = "{}",
            StorageMetadata = WorkerFixture.Storage(bucket), Action = ObjectTriggeredActionType.RevertEncryption, RemediationMetadata = "", StorageProtocolType = ProtocolType.AwsSdk
        }, RemediationsEvents.GetDirectEventBusOptions(key + RemediationsEvents.QueueTag, RemediationsEvents.RemediationToRemediationsSdkExchange, key));

        Assert.Equal(RemediationResult.Success, (await completed.Task.WaitAsync(TimeSpan.FromMinutes(1))).Result);
        Assert.Equal("top secret", await Read(bucket, "in/secret.txt"));
        Assert.False(await Exists(bucket, "in/secret_encrypted.txt"));
    }

    [Fact]
    public async Task Tagging_writes_the_scan_result_and_object_id_as_tags()
    {
        var (bucket, objectMessage) = await PutObject("in/tag.txt");
        var metadata = JsonParser<FileTaggingMetadata>.Serialize(new FileTaggingMetadata
        {
            Timestamp = "2026-01-01T00:00:00Z", ScanInstanceResultI = ScanInstanceResultI.NoThreatDetected, ResultI = ScanResult.ResultI.Allowed, BlockedReason = "",
            TaggingConfigMessage = new ObjectTaggingConfigMessage
            {
                FileTags =
                [
                    new ObjectTagMessage(new ObjectTagKeyMessage("result", "scan-result"), [], TagType.MetaDefenderResult, true),
                    new ObjectTagMessage(new ObjectTagKeyMessage("id", "file-id"), [], TagType.MetaDefenderFileId, true)
                ]
            }
        });

        var completed = await fixture.Run(RemediationActionType.Tagging, metadata, WorkerFixture.Storage(bucket), objectMessage);

        Assert.Equal(RemediationResult.Success, completed.Result);
        var tags = (await S3.GetObjectTaggingAsync(new GetObjectTaggingRequest { BucketName = bucket, Key = "in/tag.txt" })).Tagging.ToDictionary(t => t.Key, t => t.Value);
        Assert.Equal(ScanResult.ConvertToString(ScanInstanceResultI.NoThreatDetected), tags["scan-result"]);
        Assert.Equal(objectMessage.Id, tags["file-id"]);
    }
}
