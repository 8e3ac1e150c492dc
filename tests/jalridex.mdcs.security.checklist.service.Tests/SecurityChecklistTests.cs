/*
 * Integration tests for the security checklist service, run against real MongoDB, RabbitMQ and S3
 * endpoints. The fixture builds the service from the program's own registration methods and starts
 * it once. It then opens a second bus connection that the tests use to send RPCs and events, as
 * another service would. Each test creates its own bucket and storage record, drives the checklist
 * through storage-added, activation, verify and storage-deleted messages, and reads the stored
 * checklist back through the service's provider. A final test checks the score calculator in
 * isolation.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using Xunit;

namespace jalridex.mdcs.security.checklist.service.Tests;

/// <summary>
/// Starts the service from the program's registrations against the local MongoDB stand-in,
/// RabbitMQ and moto S3, and calls its RPCs over a second bus connection.
/// </summary>
public sealed class SecurityChecklistFixture : IAsyncLifetime
{
    public const string S3Url = "http://127.0.0.1:5000";
    public ServiceProvider Services { get; private set; } = null!;
    public IEventBus Driver { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The passphrase is set only when missing or empty, so a value already in the environment
        // is kept, and the Guid makes each run's value distinct.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MDSS_AES_PASSPHRASE")))
            Environment.SetEnvironmentVariable("MDSS_AES_PASSPHRASE", "tests-" + Guid.NewGuid());
        var services = new ServiceCollection();
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
        services.AddSingleton<IRestClientFactory, RestClientFactory>();
        // The program's own Configure methods are reused so the service resolves with the
        // registrations it runs with, alongside the two factories the test registers itself.
        Program.ConfigureSecurityChecklistServices(services);
        Program.ConfigureEventBus(services);
        Program.ConfigureProviders(services);
        Program.ConfigureAmazonS3Services(services);
        Services = services.BuildServiceProvider();
        // The service opens its bus synchronously and subscribes without waiting: done off the test's context.
        await Task.Run(() => Services.GetRequiredService<ISecurityChecklistService>().OnStarted(CancellationToken.None));
        // Driver is a bus connection separate from the service's own, so messages published on it
        // reach the service's subscribers through RabbitMQ.
        Driver = await new EventBusFactory().CreateEventBus(new EventBusConfig());
        // The fixed two-second wait gives the subscriptions, started without being awaited, time
        // to exist before any test publishes, and a shorter wait risks RPCs with no consumer yet.
        await Task.Delay(2000);
    }

    /// <summary>A bucket with one object and versioning on, and an S3 storage on it in MongoDB.</summary>
    public async Task<string> AddStorage()
    {
        // Twelve hex characters of a fresh Guid give every call its own bucket, so tests sharing
        // the fixture never see each other's objects.
        var bucket = "checklist-" + Guid.NewGuid().ToString("N")[..12];
        // A ServiceURL with path-style addressing sends requests to the local S3 endpoint rather
        // than to bucket subdomains, using the same credentials stored on the storage below.
        using var s3 = new AmazonS3Client(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = S3Url, ForcePathStyle = true });
        await s3.PutBucketAsync(bucket);
        await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "a.txt", ContentBody = "hello" });
        // Versioning is switched on so that the BucketVersion item can pass in the verify test.
        await s3.PutBucketVersioningAsync(new PutBucketVersioningRequest { BucketName = bucket, VersioningConfig = new S3BucketVersioningConfig { Status = VersionStatus.Enabled } });

        var storage = new AmazonS3Storage
        {
            Id = ObjectId.GenerateNewId().ToString(), Name = bucket,
            Source = new AmazonS3Source { BucketName = bucket, FolderLocation = "" },
            StorageCredentials = new AmazonS3Credentials
            {
                AccessKeyId = "test", ServiceUrl = S3Url, RegionEndpoint = "us-east-1",
                SecretAccessKey = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("test")
            }
        };
        // AddStorage writes only the storage record, so its checklist does not exist until a
        // StorageAdded RPC is sent.
        Assert.True(await Services.GetRequiredService<IStorageProvider>().AddStorage(storage));
        return storage.Id;
    }

    /// <summary>
    /// PublishRpc waits for the service's RpcResponse, and the event name picks the bus options for
    /// that event from Events.
    /// </summary>
    public Task<RpcResponse> Rpc<T>(T message, string eventName) where T : EventBusInternalMessage =>
        Driver.PublishRpc<T, RpcResponse>(message, Events.GetOptions(eventName));

    /// <summary>
    /// The read goes through the service's own provider so tests see exactly what the service
    /// stored, and the deletion tests rely on it returning null once the checklist is gone.
    /// </summary>
    public Task<SecurityChecklist> Checklist(string storageId) =>
        Services.GetRequiredService<ISecurityChecklistProvider>().GetByStorageId(storageId);

    // The buses stay open: 041 ends the process when a connection shuts down.
    public Task DisposeAsync() => Task.CompletedTask;
}

/// <summary>
/// All tests share one fixture and therefore one running service, so each test creates its own
/// storage to keep the checklists apart.
/// </summary>
public sealed class SecurityChecklistTests(SecurityChecklistFixture fixture) : IClassFixture<SecurityChecklistFixture>
{
    /// <summary>
    /// Creates a storage, sends StorageAdded to create its checklist, then enables the checklist,
    /// and fails the test at the first step that does not return Success.
    /// </summary>
    private async Task<string> StorageWithEnabledChecklist()
    {
        var storageId = await fixture.AddStorage();
        Assert.Equal(RpcResponse.ResultType.Success, (await fixture.Rpc(new StorageAddedEvent { StorageId = storageId, TenantId = "" }, Events.StorageAdded)).Result);
        Assert.Equal(RpcResponse.ResultType.Success, (await fixture.Rpc(new UpdateSecurityChecklistActivationRpcEvent { StorageId = storageId, IsEnabled = true, TenantId = "" }, Events.UpdateSecurityChecklistActivation)).Result);
        return storageId;
    }

    [Fact]
    public async Task StorageAdded_CreatesTheDefaultChecklist_AndActivationEnablesIt()
    {
        var storageId = await StorageWithEnabledChecklist();

        var checklist = await fixture.Checklist(storageId);
        Assert.True(checklist.IsEnabled);
        // The default checklist holds eight items, all disabled, and only the checklist itself is
        // switched on.
        Assert.Equal(8, checklist.Items.Count);
        Assert.All(checklist.Items, i => Assert.False(i.IsEnabled));
    }

    [Fact]
    public async Task StorageAdded_AgainForAStorageWithAChecklist_KeepsOneChecklist()
    {
        var storageId = await fixture.AddStorage();
        // StorageAdded must succeed when sent twice, and a single StorageDeleted leaving no
        // checklist afterwards shows that only one was kept.
        for (var i = 0; i < 2; i++)
            Assert.Equal(RpcResponse.ResultType.Success, (await fixture.Rpc(new StorageAddedEvent { StorageId = storageId, TenantId = "" }, Events.StorageAdded)).Result);

        await fixture.Driver.Publish(new StorageDeletedEvent { StorageId = storageId, TenantId = "" }, Events.GetOptions(Events.StorageDeleted));
        // Deletion is published without a reply, so the test polls up to 50 times at 100 ms, about
        // five seconds, until the checklist is gone.
        for (var i = 0; i < 50 && await fixture.Checklist(storageId) is not null; i++) await Task.Delay(100);

        Assert.Null(await fixture.Checklist(storageId));
    }

    [Fact]
    public async Task StorageAdded_ForAMissingStorage_Fails()
    {
        var response = await fixture.Rpc(new StorageAddedEvent { StorageId = ObjectId.GenerateNewId().ToString(), TenantId = "" }, Events.StorageAdded);
        // A random Id that matches no stored storage must produce Error rather than a new
        // checklist.
        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
    }

    [Fact]
    public async Task Verify_OfAnEnabledChecklist_TestsEveryItemOnTheBucketAndScoresIt()
    {
        var storageId = await StorageWithEnabledChecklist();
        // All items are enabled first so the verify pass must set a status on every one of the
        // eight.
        Assert.Equal(RpcResponse.ResultType.Success, (await fixture.Rpc(new EnableAllSecurityChecklistItemsRpcEvent { StorageId = storageId, TenantId = "" }, Events.EnableAllSecurityChecklistItems)).Result);

        Assert.Equal(RpcResponse.ResultType.Success, (await fixture.Rpc(new VerifySecurityChecklistRpcEvent { StorageId = storageId, TenantId = "" }, Events.VerifySecurityChecklist)).Result);

        var checklist = await fixture.Checklist(storageId);
        Assert.All(checklist.Items, i => Assert.NotEqual(SecurityChecklistItemStatus.NotSet, i.Status));
        Assert.Equal(SecurityChecklistItemStatus.Passed, checklist.Items.Single(i => i.Title == SecurityChecklistItemTitle.BucketVersion).Status);
        // The stored score must equal a fresh calculation over the stored items, and the passed
        // versioning item must make it greater than zero.
        Assert.Equal(new SecurityChecklistScoreCalculator().GetScore(checklist), checklist.Score);
        Assert.True(checklist.Score > 0);
    }

    [Fact]
    public void Score_LeavesOutPassedItemsThatAreDisabled()
    {
        var checklist = new SecurityChecklist
        {
            Items =
            [
                new SecurityChecklistItem { Priority = SecurityChecklistPriority.Critical, IsEnabled = true, Status = SecurityChecklistItemStatus.Failed },
                new SecurityChecklistItem { Priority = SecurityChecklistPriority.Critical, IsEnabled = false, Status = SecurityChecklistItemStatus.Passed }
            ]
        };

        // With one enabled critical item failed and the only passed item disabled, the expected
        // score is 0, so a disabled pass adds nothing.
        Assert.Equal(0, new SecurityChecklistScoreCalculator().GetScore(checklist));
    }

    [Fact]
    public async Task Verify_OfADisabledChecklist_Fails()
    {
        var storageId = await fixture.AddStorage();
        // Without the activation RPC the checklist stays disabled, and the verify RPC must then
        // answer with Error.
        await fixture.Rpc(new StorageAddedEvent { StorageId = storageId, TenantId = "" }, Events.StorageAdded);

        var response = await fixture.Rpc(new VerifySecurityChecklistRpcEvent { StorageId = storageId, TenantId = "" }, Events.VerifySecurityChecklist);
        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
    }

    [Fact]
    public async Task StorageDeleted_RemovesTheChecklist()
    {
        var storageId = await StorageWithEnabledChecklist();

        await fixture.Driver.Publish(new StorageDeletedEvent { StorageId = storageId, TenantId = "" }, Events.GetOptions(Events.StorageDeleted));
        for (var i = 0; i < 50 && await fixture.Checklist(storageId) is not null; i++) await Task.Delay(100);

        Assert.Null(await fixture.Checklist(storageId));
    }
}
