/*
 * Drives the job dispatcher's Graph subscription handling end to end. Each test makes one folder
 * per document library under the solution's .local/graph, seeds an account, storage and
 * event-based real-time scan into the shared fixture's stores, then sends create and delete
 * requests over the RPC bus and runs the subscription job directly. Results are read back from the
 * scan's AdditionalProperties, which reach the fixture through its scan-update handler. Each test
 * removes its scan, storage and folders in a finally block, because the fixture and the folder
 * tree are shared by the whole collection.
 */
using Xunit;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph.Models.ODataErrors;

namespace jalridex.mdcs.job.dispatcher.Tests;

/// <summary>
/// The Graph subscriptions of an event-based real-time scan of a group's SharePoint site, against the Graph stand-in of
/// GRAPH_BASE_URL (.ci/env.sh), whose folder .local/graph holds the group's document libraries as folders &lt;group&gt;~&lt;library&gt;.
/// </summary>
[Collection(nameof(ProgramFixture))]
public sealed class GraphSubscriptionJobTests(ProgramFixture fixture)
{
    /// <summary>
    /// Walks up from the test binary's folder until one holds Security.slnx, so the path does not
    /// depend on the build output layout; the loop assumes such an ancestor exists.
    /// </summary>
    private static string GraphRoot()
    {
        var root = AppContext.BaseDirectory;
        while (!System.IO.File.Exists(Path.Combine(root, "Security.slnx"))) root = Path.GetDirectoryName(root)!;
        return Path.Combine(root, ".local", "graph");
    }

    /// <summary>
    /// Sends one subscription request as an RPC with the group and optional member JSON-serialized
    /// in StorageSource; WaitAsync turns a reply that never comes into a TimeoutException after a
    /// minute instead of a hung test.
    /// </summary>
    private Task<GraphSubscriptionRpcResponse> Subscription(GraphSubscriptionActionType action, string scanId, string group, string accountId, StorageMemberDto? member = null) =>
        fixture.Bus.PublishRpc<GraphSubscriptionEvent, GraphSubscriptionRpcResponse>(new GraphSubscriptionEvent
        {
            ActionType = action, ScanId = scanId, AccountId = accountId, ClientId = "client", MdssBaseUrl = "https://mdss.local.test",
            StorageSource = JsonParser<GraphSource>.Serialize(new GraphSource { Group = group, Member = member }), TenantId = ""
        }, JobDispatcherEvents.GetOptions(nameof(GraphSubscriptionEvent))).WaitAsync(TimeSpan.FromMinutes(1));

    /// <summary>
    /// A null deserialization result becomes an empty list, so a scan after a delete can be checked
    /// with Assert.Empty.
    /// </summary>
    private List<GraphSubscriptionCacheItem> Stored(string scanId) =>
        JsonParser<List<GraphSubscriptionCacheItem>>.Deserialize(fixture.Scans[scanId].AdditionalProperties ?? "") ?? [];

    /// <summary>
    /// Graph credentials with the client secret under the built-in key, as 036 and 054 read it.
    /// </summary>
    private static GraphStorageCredentialsMessage Credentials(string tenantId, string clientId) =>
        new() { TenantId = tenantId, ClientId = clientId, ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("local-secret") };

    /// <summary>
    /// An account, its group storage and an event-based real-time scan of it in the fixture's stores.
    /// </summary>
    private (string ScanId, string StorageId, string AccountId) Seed(string group, GraphStorageCredentialsMessage credentials)
    {
        // All three ids derive from the group, which is random per test, so repeated runs do not
        // collide in the shared stores.
        var (scanId, storageId, accountId) = ("scan-" + group, "storage-" + group, "account-" + group);
        // The credentials are stored as JSON inside the account, which the dispatcher fetches by
        // AccountId through the fixture's account handler.
        fixture.Accounts[accountId] = new AccountDto { Id = accountId, Name = group, Credentials = JsonParser<GraphStorageCredentialsMessage>.Serialize(credentials)! };
        fixture.Storages[storageId] = new NewStorage
        {
            Id = storageId, Name = group, AccountId = accountId, Source = JsonParser<GraphSource>.Serialize(new GraphSource { Group = group })!,
            StorageType = new NewStorageType { ProtocolType = StorageProtocolType.GraphSdk, VendorType = StorageVendorType.SharePoint }
        };
        // The scan is real-time, enabled and event-based, the configuration the tests in this
        // class create subscriptions for.
        fixture.Scans[scanId] = new ScanDto
        {
            Id = scanId, StorageId = storageId, ScanType = ScanType.RealTime,
            ScanConfigDto = new ScanConfigDto { RealTimeScanConfig = new RealTimeScanConfigDto { IsEnabled = true, HandlingType = RealTimeHandlingType.EventBased } }
        };
        return (scanId, storageId, accountId);
    }

    [Fact]
    public async Task Subscriptions_are_created_per_document_library_renewed_and_deleted_and_a_missing_group_has_no_libraries()
    {
        // Eight hex characters of a GUID keep the group unique per run while staying short inside
        // folder names.
        var group = "g" + Guid.NewGuid().ToString("N")[..8];
        // Two libraries, so a create for the group must yield exactly two subscriptions.
        foreach (var library in new[] { "Documents", "Reports" }) Directory.CreateDirectory(Path.Combine(GraphRoot(), $"{group}~{library}"));
        var credentials = Credentials("local-tenant", "local-client");
        var (scanId, storageId, accountId) = Seed(group, credentials);
        // A Graph client with the same credentials, used only to probe afterwards whether
        // subscriptions still exist.
        var graph = fixture.Services.GetRequiredService<IGraphServiceClientFactory>().Create(credentials);
        async Task AssertGone(IEnumerable<string> subscriptionIds)
        {
            // A subscription already gone answers a second delete with an ODataError of status
            // 404; a successful delete or any other status fails the test.
            foreach (var id in subscriptionIds)
                Assert.Equal(404, (await Assert.ThrowsAsync<ODataError>(() => graph.Subscriptions[id].DeleteAsync())).ResponseStatusCode);
        }

        try
        {
            var created = await Subscription(GraphSubscriptionActionType.Create, scanId, group, accountId);

            Assert.Equal(RpcResponse.ResultType.Success, created.Result);
            var subscriptions = Stored(scanId);
            // ListId is the library folder name; Order makes the comparison independent of the
            // order the subscriptions were created in.
            Assert.Equal([$"{group}~Documents", $"{group}~Reports"], subscriptions.Select(s => s.ListId).Order());
            // A fresh subscription expires more than 29 days out and already carries a delta link.
            Assert.All(subscriptions, s => Assert.True(s.SubscriptionExpiryUtc > DateTime.UtcNow.AddDays(29) && s.DeltaLink != null));

            // Due for renewal: the job replaces each subscription (the old one is deleted) and renews each delta link.
            var due = subscriptions.Select(s => { s.SubscriptionExpiryUtc = s.DeltaLinkExpiryUtc = DateTime.UtcNow.AddDays(1); return s; }).ToList();
            // The Select above changes the items of subscriptions in place, so that list now shows
            // the one-day expiries too, but its subscription ids, compared below, are unchanged.
            // The write goes through the cache the job reads and is flushed to the fixture's scan
            // store.
            await fixture.Services.GetRequiredService<IWriteThroughCachedProvider<ScanDto>>().WriteToCacheAndFlushAsync(scanId,
                s => s.AdditionalProperties = JsonParser<List<GraphSubscriptionCacheItem>>.Serialize(due), CancellationToken.None);
            // One pass of the job inside a fresh DI scope that is disposed right after.
            using (var scope = fixture.Services.CreateScope()) await scope.ServiceProvider.GetRequiredService<IGraphSubscriptionJob>().StartJob();

            var renewed = Stored(scanId);
            Assert.Equal([$"{group}~Documents", $"{group}~Reports"], renewed.Select(s => s.ListId).Order());
            // Both expiries are pushed back out: the subscription beyond 29 days and the delta
            // link beyond six.
            Assert.All(renewed, s => Assert.True(s.SubscriptionExpiryUtc > DateTime.UtcNow.AddDays(29) && s.DeltaLinkExpiryUtc > DateTime.UtcNow.AddDays(6)));
            // An empty intersection means every renewed subscription has a new id, so renewal
            // replaced the subscriptions rather than extending them.
            Assert.Empty(renewed.Select(s => s.SubscriptionId).Intersect(subscriptions.Select(s => s.SubscriptionId)));
            // The replaced subscriptions must also be gone from Graph.
            await AssertGone(subscriptions.Select(s => s.SubscriptionId));

            // The delete request must succeed, clear the stored list and remove the renewed
            // subscriptions from Graph.
            Assert.Equal(RpcResponse.ResultType.Success, (await Subscription(GraphSubscriptionActionType.Delete, scanId, group, accountId)).Result);
            Assert.Empty(Stored(scanId));
            await AssertGone(renewed.Select(s => s.SubscriptionId));

            // A group with no library folders makes the create fail with an Error result and the
            // response key below, instead of succeeding with no subscriptions.
            var missing = await Subscription(GraphSubscriptionActionType.Create, scanId, "no-such-group-" + group, accountId);
            Assert.Equal((RpcResponse.ResultType.Error, "REST_API_MSG_GRAPH_DOCUMENT_LIBRARIES_ERROR"), (missing.Result, missing.ResponseKey));
        }
        finally
        {
            // Runs even when an assertion fails; the account entry stays in Accounts, and the
            // library folders are deleted recursively.
            fixture.Scans.TryRemove(scanId, out _);
            fixture.Storages.TryRemove(storageId, out _);
            foreach (var library in new[] { "Documents", "Reports" }) Directory.Delete(Path.Combine(GraphRoot(), $"{group}~{library}"), true);
        }
    }

    [Fact]
    public async Task A_named_library_is_found_by_its_url_name_and_a_subscription_gone_from_graph_is_still_replaced_on_renewal()
    {
        // Two folders exist, but the member chosen below names only one of them.
        var group = "g" + Guid.NewGuid().ToString("N")[..8];
        foreach (var library in new[] { "Docs", "Reports" }) Directory.CreateDirectory(Path.Combine(GraphRoot(), $"{group}~{library}"));
        var credentials = Credentials("local-tenant", "local-client");
        var (scanId, storageId, accountId) = Seed(group, credentials);
        try
        {
            // The library's display name differs from its URL name, as SharePoint's often do.
            var created = await Subscription(GraphSubscriptionActionType.Create, scanId, group, accountId, new StorageMemberDto { Id = "m1", Name = "Team Documents", NameUrl = "Docs" });

            Assert.Equal(RpcResponse.ResultType.Success, created.Result);
            // Assert.Single: naming a member limits the create to that one library even though the
            // group has two.
            var subscription = Assert.Single(Stored(scanId));
            // The library was matched by its NameUrl, Docs, not by the display name Team
            // Documents.
            Assert.Equal($"{group}~Docs", subscription.ListId);

            // The subscription has gone from Graph (deleted there) by the time it is due for renewal.
            await fixture.Services.GetRequiredService<IGraphServiceClientFactory>().Create(credentials).Subscriptions[subscription.SubscriptionId].DeleteAsync();
            // Only the stored copy is made due for renewal; the Graph-side subscription is already
            // deleted.
            subscription.SubscriptionExpiryUtc = DateTime.UtcNow.AddDays(1);
            await fixture.Services.GetRequiredService<IWriteThroughCachedProvider<ScanDto>>().WriteToCacheAndFlushAsync(scanId,
                s => s.AdditionalProperties = JsonParser<List<GraphSubscriptionCacheItem>>.Serialize([subscription]), CancellationToken.None);
            // The job now renews a subscription that no longer exists in Graph.
            using (var scope = fixture.Services.CreateScope()) await scope.ServiceProvider.GetRequiredService<IGraphSubscriptionJob>().StartJob();

            var renewed = Assert.Single(Stored(scanId));
            // A new id and an expiry more than 29 days out show the subscription was created
            // again.
            Assert.NotEqual(subscription.SubscriptionId, renewed.SubscriptionId);
            Assert.True(renewed.SubscriptionExpiryUtc > DateTime.UtcNow.AddDays(29));
            // Removes the new subscription; the result is not asserted here.
            await Subscription(GraphSubscriptionActionType.Delete, scanId, group, accountId);
        }
        finally
        {
            fixture.Scans.TryRemove(scanId, out _);
            fixture.Storages.TryRemove(storageId, out _);
            foreach (var library in new[] { "Docs", "Reports" }) Directory.Delete(Path.Combine(GraphRoot(), $"{group}~{library}"), true);
        }
    }

    [Fact]
    public async Task After_a_key_rotation_a_subscription_is_still_created_with_the_secret_under_the_built_in_key()
    {
        // 049 rotate stores a key and re-encrypts the outer credentials only; the inner client secret stays under the built-in key.
        var group = "g" + Guid.NewGuid().ToString("N")[..8];
        // A single library, so exactly one subscription is expected.
        Directory.CreateDirectory(Path.Combine(GraphRoot(), $"{group}~Documents"));
        // The stand-in's second app, so no client of another test is reused.
        var (scanId, storageId, accountId) = Seed(group, Credentials("00000000-0000-0000-0000-000000000001", "00000000-0000-0000-0000-000000000002"));
        // The key row's JSON is kept in key, so the finally block can delete exactly this settings
        // row by its value.
        var key = System.Text.Json.JsonSerializer.Serialize(new EncryptionKeySql { Value = Guid.NewGuid().ToString("N"), CreatedAt = DateTime.UtcNow });
        // One scope serves both adding the key and deleting it in finally, so it is declared
        // outside the try.
        using var scope = fixture.Services.CreateScope();
        // The key is added before the create, so the dispatcher reads the credentials while this
        // extra key is present.
        await scope.ServiceProvider.GetRequiredService<ISettingsRepository>().AddNullEncryptionKey(key);
        try
        {
            var created = await Subscription(GraphSubscriptionActionType.Create, scanId, group, accountId);

            Assert.Equal(RpcResponse.ResultType.Success, created.Result);
            // The create succeeds with the one library, so the client secret was still readable.
            Assert.Equal($"{group}~Documents", Assert.Single(Stored(scanId)).ListId);
            await Subscription(GraphSubscriptionActionType.Delete, scanId, group, accountId);
        }
        finally
        {
            // ExecuteDeleteAsync deletes in SQL, matching the settings row on the serialized value
            // written above.
            await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Settings.Where(s => s.Value == key).ExecuteDeleteAsync();
            fixture.Scans.TryRemove(scanId, out _);
            fixture.Storages.TryRemove(storageId, out _);
            Directory.Delete(Path.Combine(GraphRoot(), $"{group}~Documents"), true);
        }
    }
}
