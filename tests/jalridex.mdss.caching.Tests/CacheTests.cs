/*
 * Tests the caching layer's hash and list services, its distributed lock and its log aggregator on
 * Redis. A module initializer first sets the retry count to zero for the whole test process. The
 * first test points the services at a closed port to check that failures come back as false or
 * null. The rest share one lazily opened connection and use GUID keys so runs do not collide.
 */
using System.Runtime.CompilerServices;
using StackExchange.Redis;
using Xunit;

namespace jalridex.mdss.caching.Tests;

internal static class RetrySettings
{
    /// <summary>
    /// The retry settings are read once per process; without this a call over a down server
    /// would wait 30 + 60 + 90 seconds before giving up.
    /// </summary>
    [ModuleInitializer]
    internal static void NoRetries() => Environment.SetEnvironmentVariable("POLLY_RETRY_COUNT", "0");
}

/// <summary>
/// Runs against the local Redis (CACHE_SERVICE_URI, else CACHE_SERVICE_URL:CACHE_SERVICE_PORT,
/// else localhost:6379), apart from the first test.
/// </summary>
public class CacheTests
{
    /// <summary>
    /// Opened on first use, so the first test, which never touches it, can run with no Redis server
    /// up.
    /// </summary>
    private static readonly Lazy<ConnectionMultiplexer> Redis =
        new(() => ConnectionMultiplexer.Connect(CacheServerSettings.GetCacheConnectionString()));

    private static ICacheServiceFactory Factory(IConnectionMultiplexer redis) =>
        new CacheServiceFactory(new CacheWrapper(redis), new CacheServiceRetryPolicy());

    private static string NewKey() => "test-" + Guid.NewGuid().ToString("N");

    [Fact]
    public async Task CacheCalls_OverAnUnreachableServer_ReturnFalseOrDefault_InsteadOfThrowing()
    {
        // Port 1 with abortConnect=false gives a multiplexer that is created without error but has
        // no server. FailFast makes each command fail at once instead of waiting in the backlog.
        var options = ConfigurationOptions.Parse("127.0.0.1:1,abortConnect=false,connectTimeout=200");
        options.BacklogPolicy = BacklogPolicy.FailFast;
        using var down = await ConnectionMultiplexer.ConnectAsync(options);
        var cache = Factory(down).CreateHashService();

        Assert.False(await cache.Set("k", "v", new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) }));
        Assert.Null(await cache.Get<string>("k"));
        Assert.Null(await cache.HashIncrement("k", "n", 1, new CacheOptions()));
        Assert.False(await cache.CacheItemKeyExists("k"));
    }

    [Fact]
    public async Task Set_GivesTheKeyATtlOnlyWhenAnExpirationIsAsked()
    {
        var cache = Factory(Redis.Value).CreateHashService();
        string absolute = NewKey(), none = NewKey();

        await cache.Set(absolute, 1, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });
        await cache.Set(none, 1, new CacheOptions { ExpirationType = ExpirationType.None, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });

        var db = Redis.Value.GetDatabase();
        // The upper bound is the requested minute. The lower bound allows for time passing between
        // the set and this read.
        Assert.InRange(db.KeyTimeToLive(absolute)!.Value, TimeSpan.FromSeconds(50), TimeSpan.FromMinutes(1));
        // With ExpirationType.None the given span is ignored and the key has no TTL.
        Assert.Null(db.KeyTimeToLive(none));
        // Only this key needs removing, since the other expires on its own within a minute.
        await cache.RemoveCacheItem(none);
    }

    [Fact]
    public async Task DistributedLock_SkipsASecondRunnerWhileTheFirstHoldsIt()
    {
        var factory = Factory(Redis.Value);
        var key = NewKey();
        var secondRan = false;
        bool secondAcquired = true;

        // The second lock is tried on the same key from inside the first lock's work, so it runs
        // while the first still holds the key.
        var firstAcquired = await new RedisDistributedLock(factory).RunExclusiveAsync(key, async ct =>
        {
            secondAcquired = await new RedisDistributedLock(factory).RunExclusiveAsync(key, _ =>
            {
                secondRan = true;
                return Task.CompletedTask;
            }, ct);
        }, CancellationToken.None);

        Assert.True(firstAcquired);
        Assert.False(secondAcquired);
        Assert.False(secondRan);
        // Once the first run completes its key is gone, so the lock is released on completion.
        Assert.False(await factory.CreateHashService().CacheItemKeyExists(key));
    }

    [Fact]
    public async Task DistributedLock_WhoseKeyExpiredUnderItsWork_LeavesTheNextHoldersKey()
    {
        var factory = Factory(Redis.Value);
        var key = NewKey();
        var secondHolds = new TaskCompletionSource();
        var firstDone = new TaskCompletionSource();
        Task<bool> second = Task.FromResult(false);

        await new RedisDistributedLock(factory).RunExclusiveAsync(key, async _ =>
        {
            // Deleting the key mid-work makes the first lock look expired, which lets a second
            // runner take it.
            await Redis.Value.GetDatabase().KeyDeleteAsync(key); // the key expires while the work runs
            // The second runner's work waits on firstDone, so its key stays held until the test
            // releases it.
            second = new RedisDistributedLock(factory).RunExclusiveAsync(key, _ => { secondHolds.SetResult(); return firstDone.Task; }, CancellationToken.None);
            await secondHolds.Task;
        }, CancellationToken.None);

        // Read before firstDone is set. The first lock's release must not have removed the key the
        // second holder now owns.
        var stillHeld = await factory.CreateHashService().CacheItemKeyExists(key);
        firstDone.SetResult();
        Assert.True(await second);
        Assert.True(stillHeld);
    }

    [Fact]
    public async Task SortedSetPages_ReturnEveryEntryOnce_HighestScoreFirst()
    {
        var key = NewKey();
        var db = Redis.Value.GetDatabase();
        // Scores run 0, 10, 20, 30, 40. The pages must return them from the highest score down.
        for (var i = 0; i < 5; i++)
            await db.SortedSetAddAsync(key, $"folder-{i}", i * 10);

        var pages = new List<List<string>>();
        await foreach (var page in await Factory(Redis.Value).CreateListService().GetPaginatedSortedSet(key, 2))
            pages.Add(page.ToList());
        await db.KeyDeleteAsync(key);

        Assert.Equal(["folder-4", "folder-3", "folder-2", "folder-1", "folder-0"], pages.SelectMany(page => page));
        // With a page size of 2, the five entries need at least three pages, and none may hold
        // more than 2.
        Assert.All(pages, page => Assert.True(page.Count <= 2));
    }

    [Fact]
    public async Task LogAggregator_SuppressesOnlyARepeatOfTheLastValue()
    {
        var aggregator = new CommonLogAggregator(Factory(Redis.Value));
        var key = NewKey();

        Assert.True(await aggregator.ShouldLog(key, "status", "down"));
        // The same value for the same key and name is suppressed, while a different value is
        // logged again.
        Assert.False(await aggregator.ShouldLog(key, "status", "down"));
        Assert.True(await aggregator.ShouldLog(key, "status", "up"));
    }
}
