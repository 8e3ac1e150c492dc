/*
 * Starts the Alibaba Cloud discovery service. It reads appsettings.json plus an optional
 * environment-specific file and configures Serilog from them. It then registers the cache, event
 * bus, discovery services and factories in a generic host and runs two hosted services until the
 * token is cancelled. Ctrl+C runs Shutdown, which cancels the token, stops and disposes the host,
 * and exits with code 0, while process exit only cancels the token. A failure while building or
 * running is logged as fatal and sets exit code 1.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using jalridex.mdss.caching;
using jalridex.mdss.discovery.alibabacloud.service;
using jalridex.mdss.eventbus.common;
using Serilog;
using StackExchange.Redis;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal static class Program
{
    /// <summary>
    /// Shared by RunAsync in Main and by both shutdown paths; cancelling it ends RunAsync.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new();
    /// <summary>
    /// Static so Shutdown can reach the host built in Main; it stays null until the build
    /// completes.
    /// </summary>
    private static IHost? _host;
    public static async Task Main()
    {
        var config = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", false, true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
            .Build();

        // The logger is set before the host is built so that failures caught below can still be
        // logged.
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(config)
            .CreateLogger();

        try
        {
            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    // ConfigureCache connects to Redis synchronously while services are
                    // registered, so a connection error can surface during the build and land in
                    // the fatal catch.
                    ConfigureCache(services);
                    ConfigureEventBus(services);

                    ConfigureUtils(services);

                    ConfigureServices(services);
                    ConfigureFactories(services);

                    ConfigureLogging(services);

                    services.AddHostedService<DiscoveryServiceHostedService>();
                    services.AddHostedService<StorageRequestsHandler>();
                })
                .UseConsoleLifetime()
                .Build();

            // Ctrl+C runs the full Shutdown, which ends the process itself.
            Console.CancelKeyPress += async (_, _) => await Shutdown().ConfigureAwait(false);
            // Process exit only cancels the token; the host then stops through RunAsync's
            // cancellation.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Unable to start alibabacloud discovery service!");
            Environment.ExitCode = 1;
        }
        finally
        {
            // Flushes buffered log events, including the fatal entry, before Main returns.
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureCache(IServiceCollection services)
    {
        var connectionConfiguration = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
        // SyncTimeout is in milliseconds, so synchronous cache calls get ten seconds.
        connectionConfiguration.SyncTimeout = 10000;

        ConnectionMultiplexer connection = ConnectionMultiplexer.Connect(connectionConfiguration);
        // One connection is registered as a singleton and shared by every consumer of
        // IConnectionMultiplexer.
        services.AddSingleton<IConnectionMultiplexer>(connection);
        services.AddSingleton<ICacheWrapper>(provider => new CacheWrapper(provider.GetRequiredService<IConnectionMultiplexer>()));
        services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
        services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
    }

    private static void ConfigureFactories(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
        services.AddTransient<IAlibabaCloudClientFactory, AlibabaCloudClientFactory>();
        services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
    }

    private static void ConfigureUtils(IServiceCollection services)
    {
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryService, DiscoveryService>();
        services.AddTransient<IObjectEntryHandler, ObjectEntryHandler>();
        services.AddTransient<IObjectDiscoveredHandler, ObjectDiscoveredHandler>();
        services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();
        services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
        services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();
        services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
        services.AddTransient<IPresignedUrlService, PresignedUrlService>();
        services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
        // A singleton, unlike the transient services above, so all consumers receive the same
        // instance.
        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
    }

    private static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        services.AddSingleton<EventBusService>();
        // Both interfaces resolve the concrete singleton, so they share the one EventBusService
        // instance rather than creating separate ones.
        services.AddSingleton<IEventBusService>(sp => sp.GetRequiredService<EventBusService>());
        services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(sp => sp.GetRequiredService<EventBusService>());
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
    }

    private static async Task Shutdown()
    {
        Log.Information("Initiated shut down...");
        // Cancelling first lets RunAsync in Main start returning while the host is stopped here.
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync().ConfigureAwait(false);
            _host.Dispose();
        }

        Log.Information("Shut down completed.");

        // Forces exit code 0 whatever Environment.ExitCode held before.
        Environment.Exit(0);
    }
}
