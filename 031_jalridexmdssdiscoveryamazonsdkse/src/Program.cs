/*
 * Starts the Amazon SDK discovery host. It reads appsettings.json and an optional file for the
 * environment, and configures Serilog from them before the host is built. Building the host
 * registers the cache, event bus, utilities, services, factories and logging, plus two hosted
 * services. The host runs until the shared token is cancelled. Cancellation comes from a process
 * exit or from Ctrl+C, and Ctrl+C goes through Shutdown, which stops and disposes the host and
 * then exits the process. Any exception during build or run is logged as fatal and sets exit code
 * 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using StackExchange.Redis;
using caching = jalridex.mdss.caching;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal static class Program
{
    /// <summary>
    /// This one token source is shared by RunAsync, the ProcessExit handler and Shutdown, so
    /// cancelling it from any of them ends the run.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

    /// <summary>
    /// The host is kept in a static field so that Shutdown can stop it. The field is still null if
    /// building failed.
    /// </summary>
    private static IHost? _host;

    public static async Task Main()
    {
        // appsettings.json is required. If ASPNETCORE_ENVIRONMENT is unset, the second name
        // becomes "appsettings..json", which the optional flag lets pass without error.
        var config = new ConfigurationBuilder().AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddJsonFile("appsettings." + Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") + ".json",
                optional: true, reloadOnChange: true).Build();
        
        // The logger is created before the host is built, so failures during registration and
        // build can be logged as fatal.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(config)
            .CreateLogger();
        try
        {
            // The ConfigureServices callback runs inside Build, so a cache connection failure
            // there is caught by the catch below.
            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    ConfigureCache(services);
                    ConfigureEventBus(services);
                    ConfigureUtils(services);
                    ConfigureServices(services);
                    ConfigureFactories(services);
                    ConfigureLogging(services);
                    services.AddHostedService<DiscoveryServiceHostedService>();
                })
                .UseConsoleLifetime()
                .Build();

            Console.CancelKeyPress += async (_, _) =>
            {
                await Shutdown().ConfigureAwait(false);
            };

            // On process exit only the token is cancelled, which lets RunAsync return normally
            // through the finally block.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unable to start Amazon SDK Discovery service");
            Environment.ExitCode = 1;
        }
        finally
        {
            // The finally block flushes the logs, so the fatal message is written even after a
            // failed start.
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureCache(IServiceCollection services)
    {
        // SyncTimeout is in milliseconds, so 10_000 allows each synchronous cache call up to ten
        // seconds.
        var configurationOptions = ConfigurationOptions.Parse(caching.CacheServerSettings.GetCacheConnectionString());
        configurationOptions.SyncTimeout = 10_000; // 10 seconds
        // The connection is made right away, at registration time, rather than on first use.
        var cacheMultiplexer = ConnectionMultiplexer.Connect(configurationOptions);
        services.AddSingleton<IConnectionMultiplexer>(cacheMultiplexer);
        // The cache wrapper is built on the same multiplexer that is registered above, so both
        // share one connection.
        services.AddSingleton<caching.ICacheWrapper>(new caching.CacheWrapper(cacheMultiplexer));
        services.AddTransient<caching.ICacheServiceRetryPolicy, caching.CacheServiceRetryPolicy>();
        services.AddTransient<caching.ICacheServiceFactory, caching.CacheServiceFactory>();
    }

    private static void ConfigureFactories(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
        services.AddTransient<IAmazonClientFactory, AmazonClientFactory>();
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
        services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();
        services.AddTransient<IObjectDiscoveredHandler, ObjectDiscoveredHandler>();
        services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
        services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();
        services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
        services.AddTransient<IPresignedUrlService, PresignedUrlService>();
        services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
        // This handler is a singleton, so one instance is shared by every consumer, unlike the
        // transient services around it.
        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
        // This is a second hosted service; it runs alongside DiscoveryServiceHostedService.
        services.AddHostedService<StorageRequestsHandler>();
    }

    private static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        services.AddSingleton<EventBusService>();
        // Both interfaces resolve to the single EventBusService registered above, so they share
        // one instance instead of getting one each.
        services.AddSingleton<IEventBusService>(sp => sp.GetRequiredService<EventBusService>());
        services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(sp => sp.GetRequiredService<EventBusService>());
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<caching.ICommonLogAggregator, caching.CommonLogAggregator>();
    }

    private static async Task Shutdown()
    {
        Log.Information("Initiated shut down...");
        // The token is cancelled before StopAsync, so work that observes the token starts to wind
        // down first.
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync().ConfigureAwait(false);
            _host.Dispose();
        }

        Log.Information("Shut down completed.");
        // Environment.Exit ends the process at once, so Main does not resume after the awaited
        // RunAsync.
        Environment.Exit(0);
    }
}
