using System.Collections.Concurrent;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using Xunit;

namespace jalridex.mdcs.load.balancer.service.Tests;

/// <summary>
/// Starts the service from the program's registrations against the local MongoDB stand-in, Redis
/// and RabbitMQ, and drives it with events over a second bus connection.
/// </summary>
public sealed class LoadBalancerFixture : IAsyncLifetime
{
    public ServiceProvider Services { get; private set; } = null!;
    public IEventBus Driver { get; private set; } = null!;
    public ConcurrentQueue<ObjectReadyForScanEvent> Ready { get; } = new();
    public string RunId { get; } = Guid.NewGuid().ToString("N");

    public async Task<(CorePool Pool, MetaDefenderCore[] Cores)> AddPool(IServiceProvider services, int cores)
    {
        var pool = new CorePool { Id = ObjectId.GenerateNewId().ToString(), Name = "pool-" + RunId };
        await services.GetRequiredService<ICorePoolProvider>().Add(pool);
        var mdCores = Enumerable.Range(0, cores).Select(i => new MetaDefenderCore
            { Id = ObjectId.GenerateNewId().ToString(), CorePoolId = pool.Id, Url = $"http://127.0.0.1:{8008 + i}" }).ToArray();
        foreach (var core in mdCores) await services.GetRequiredService<IMetaDefenderCoreProvider>().Add(core);
        return (pool, mdCores);
    }

    public (CorePool Pool, MetaDefenderCore[] Cores) RoundRobinPool, UnavailablePool;

    public async Task InitializeAsync()
    {
        // Its own RabbitMQ virtual host (made by .ci/servers.sh): 015 and 021 declare object_ready_for_scan_queue_* differently.
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v015");
        var services = new ServiceCollection();
        Program.ConfigureCache(services);
        Program.ConfigureEventBus(services);
        Program.ConfigureDbProviders(services);
        Program.ConfigureLoadBalancers(services);
        Program.ConfigureUtils(services);
        services.AddSingleton<ILoadBalancerService, LoadBalancerService>();
        Services = services.BuildServiceProvider();

        RoundRobinPool = await AddPool(Services, 2);
        UnavailablePool = await AddPool(Services, 2);
        await Services.GetRequiredService<ILoadBalancerService>().OnStarted();

        Driver = await new EventBusFactory().CreateEventBus(new EventBusConfig());
        await Driver.Subscribe<ObjectReadyForScanEvent>(ScanningToLoadBalancerEvents.GetOptions(ScanningToLoadBalancerEvents.ObjectReadyForScan),
            (e, _) => { Ready.Enqueue(e); return Task.CompletedTask; });
    }

    // The buses stay open: 041 ends the process when a connection shuts down.
    public Task DisposeAsync() => Task.CompletedTask;
}

public sealed class LoadBalancerTests(LoadBalancerFixture fixture) : IClassFixture<LoadBalancerFixture>
{
    private ObjectDiscoveredEvent Object(string corePoolId) =>
        new($"{fixture.RunId}-{Guid.NewGuid():N}", new DownloadObjectInformation { Protocol = DownloadProtocol.Rest, Length = 1 }, corePoolId, 0)
            { TenantId = string.Empty };

    private Task Publish(ObjectDiscoveredEvent e) =>
        fixture.Driver.Publish(e, DiscoveryToLoadBalancerEvents.GetOptions(DiscoveryToLoadBalancerEvents.ObjectDiscovered));

    private async Task<List<string>> ReadyCores(IEnumerable<string> objectIds)
    {
        var ids = objectIds.ToHashSet();
        for (var i = 0; i < 100; i++)
        {
            var got = fixture.Ready.Where(e => ids.Contains(e.ObjectDiscoveredEvent.ObjectId)).ToList();
            if (got.Count >= ids.Count)
                return got.Select(e => e.MetaDefenderCoreId).ToList();
            await Task.Delay(100);
        }
        throw new TimeoutException("No ObjectReadyForScanEvent for every object");
    }

    [Fact]
    public async Task ObjectDiscovered_SpreadsObjectsOverThePoolsEnginesInTurn()
    {
        var (pool, cores) = fixture.RoundRobinPool;
        var objects = Enumerable.Range(0, 3).Select(_ => Object(pool.Id)).ToList();
        foreach (var o in objects) await Publish(o);

        var picked = await ReadyCores(objects.Select(o => o.ObjectId));

        Assert.Equal([1, 2], cores.Select(c => picked.Count(p => p == c.Id)).Order());
    }

    [Fact]
    public async Task UnavailableEngine_IsSkippedAndTheObjectGoesToAnother()
    {
        var (pool, cores) = fixture.UnavailablePool;
        var retried = Object(pool.Id);
        await fixture.Driver.Publish(new MetaDefenderCoreUnavailableEvent { MetaDefenderCoreId = cores[0].Id, ObjectDiscoveredEvent = retried, TenantId = string.Empty },
            ScanningToLoadBalancerEvents.GetOptions(ScanningToLoadBalancerEvents.MetaDefenderCoreUnavailable));
        Assert.Equal([cores[1].Id], await ReadyCores([retried.ObjectId]));

        var next = new[] { Object(pool.Id), Object(pool.Id) };
        foreach (var o in next) await Publish(o);
        Assert.All(await ReadyCores(next.Select(o => o.ObjectId)), id => Assert.Equal(cores[1].Id, id));
    }

    [Fact]
    public async Task CorePoolUpdated_AddsAndDeletesAPoolsBalancer()
    {
        var manager = fixture.Services.GetRequiredService<ICorePoolLoadBalancerManager>();
        var (pool, cores) = await fixture.AddPool(fixture.Services, 1);
        var options = GatewayToLoadBalancerEvents.GetOptions(GatewayToLoadBalancerEvents.CorePoolUpdated);

        await fixture.Driver.Publish(new CorePoolUpdatedEvent { CorePoolId = pool.Id, CorePoolUpdateType = CorePoolUpdateType.Add, TenantId = string.Empty }, options);
        for (var i = 0; i < 50 && !Found(); i++) await Task.Delay(100);
        var o = Object(pool.Id);
        await Publish(o);
        Assert.Equal([cores[0].Id], await ReadyCores([o.ObjectId]));

        await fixture.Driver.Publish(new CorePoolUpdatedEvent { CorePoolId = pool.Id, CorePoolUpdateType = CorePoolUpdateType.Delete, TenantId = string.Empty }, options);
        for (var i = 0; i < 50 && Found(); i++) await Task.Delay(100);
        Assert.Throws<LoadBalancerNotFoundException>(() => manager.GetLoadBalancer(pool.Id));

        bool Found() { try { manager.GetLoadBalancer(pool.Id); return true; } catch (LoadBalancerNotFoundException) { return false; } }
    }
}
