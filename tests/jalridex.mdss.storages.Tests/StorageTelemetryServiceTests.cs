using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.optel;
using jalridex.optel;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using Xunit;

namespace jalridex.mdss.storages.Tests;

/// <summary>
/// Runs against the local Redis, in a database of its own so that the fixed keys the service reads
/// are not shared with other services' tests.
/// </summary>
public class StorageTelemetryServiceTests
{
    private sealed class Deployment : IDeploymentProvider
    {
        public string DeploymentId { get; private set; } = "";
        public void SetDeploymentId(string deploymentId) => DeploymentId = deploymentId;
    }

    private sealed class TelemetryBus(TelemetryConfig config) : IGetTelemetryEventBusService
    {
        public Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default) =>
            Task.FromResult(new GetTelemetryConfigRpcResponse { Result = eventbus.common.RpcResponse.ResultType.Success, TelemetryConfig = config });
    }

    private sealed class TelemetryManager : IMdssTelemetryManager
    {
        public TelemetryConfig? Applied { get; private set; }
        public void Reconfigure(TelemetryConfig telemetryConfig) => Applied = telemetryConfig;
        public void Dispose() { }
    }

    [Fact]
    public async Task OnceTheJobDispatcherListens_DeploymentIdAndTelemetryConfigAreApplied()
    {
        var options = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
        options.DefaultDatabase = 14;
        using var redis = await ConnectionMultiplexer.ConnectAsync(options);
        var cacheFactory = new CacheServiceFactory(new CacheWrapper(redis), new CacheServiceRetryPolicy());
        var cache = cacheFactory.CreateHashService();
        await cache.Set("JobDispatcherListening", true, new CacheOptions());
        await cache.Set("DeploymentId", "deployment-059", new CacheOptions());

        var config = new TelemetryConfig { IsEnabled = true, AutoInstrumentation = false, OptelCollectors = [] };
        var deployment = new Deployment();
        var manager = new TelemetryManager();
        var provider = new ServiceCollection()
            .AddSingleton<ICacheServiceFactory>(cacheFactory)
            .AddSingleton<IDeploymentProvider>(deployment)
            .AddSingleton<IGetTelemetryEventBusService>(new TelemetryBus(config))
            .AddSingleton<IMdssTelemetryManager>(manager)
            .BuildServiceProvider();

        await new StorageTelemetryService(provider).OnStarted(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        Assert.Equal("deployment-059", deployment.DeploymentId);
        Assert.Same(config, manager.Applied);
    }
}
