/*
 * Hosts the OneDrive discovery service. It loads appsettings.json plus an optional per-environment
 * file and configures Serilog from them. It then registers the cache, event bus, discovery,
 * logging, utility and Graph request services and runs three hosted services until the host stops.
 * A startup failure is logged as fatal and sets exit code 1, and the logger is flushed whenever
 * Main leaves the try block. Ctrl+C runs Shutdown, which cancels the shared token, stops and
 * disposes the host and exits; process exit only cancels the token.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;
using StackExchange.Redis;

namespace jalridex.mdss.discovery.onedrive.service;

internal static class Program
{
    /// <summary>
    /// Shared by RunAsync and both shutdown paths; cancelling it from either path ends RunAsync.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new();
    /// <summary>
    /// Static so Shutdown, which runs from the Ctrl+C handler, can stop and dispose it. It stays
    /// null until Build completes.
    /// </summary>
    private static IHost? _host;

    public static async Task Main()
    {
        // appsettings.json is required and the environment file is optional; both reload on
        // change. With ASPNETCORE_ENVIRONMENT unset, the second name becomes "appsettings..json",
        // which is simply skipped as optional.
        var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json", false, true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
            .Build();

        // Created before the try block so that startup failures inside it can be logged as fatal.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

        try
        {
            // The ConfigureServices delegate runs during Build. The Redis connection in
            // ConfigureCache therefore happens here, and a failure throws into the catch below.
            _host = new HostBuilder().ConfigureServices((_, services) =>
            {
                ConfigureCache(services);
                ConfigureEventBus(services);
                ConfigureServices(services);
                ConfigureLogging(services);
                ConfigureUtils(services);
                services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
                services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
                services.AddTransient<IObjectDiscoveredHandler, ObjectDiscoveredHandler>();
                ConfigureOneDriveRequestsFactories(services);
                // Hosted services start in the order they are registered.
                services.AddHostedService<DiscoveryServiceHostedService>();
                services.AddHostedService<StorageRequestsHandler>();
                services.AddHostedService<DeltaChangesHandler>();
            }).UseConsoleLifetime().Build();

            // RunAsync returns only after the host stops, so the two handlers registered below are
            // attached before it starts.
            Console.CancelKeyPress += async (_, _) => { await Shutdown().ConfigureAwait(false); };

            // Unlike Ctrl+C, process exit only cancels the token and does not call Shutdown.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unable to start OneDrive Discovery service");
            Environment.ExitCode = 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureCache(IServiceCollection services)
    {
        // SyncTimeout is in milliseconds, so synchronous Redis operations wait up to 10 seconds.
        // Connect itself is synchronous and runs while services are being registered.
        var options = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
        options.SyncTimeout = 10000;
        var connectionMultiplexer = ConnectionMultiplexer.Connect(options);
        // One multiplexer instance serves the whole process, and the singleton CacheWrapper is
        // built on top of it.
        services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);
        services.AddSingleton<ICacheWrapper>(provider => new CacheWrapper(provider.GetRequiredService<IConnectionMultiplexer>()));
        services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
        services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryService, DiscoveryService>();
        services.AddTransient<IObjectEntryHandler, ObjectEntryHandler>();
        services.AddTransient<IObjectOwnerHelper, ObjectOwnerHelper>();
        services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();
        services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
        services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();
        services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
        services.AddTransient<IPresignedUrlService, PresignedUrlService>();
        services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
        services.AddTransient<IStorageDiscoveryHandler, StorageDiscoveryHandler>();
        // A singleton, unlike the transient services around it, so every consumer shares one
        // instance and whatever state it holds.
        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
    }

    private static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        // A single EventBusService instance backs both interfaces below, so they resolve to the
        // same object.
        services.AddSingleton<EventBusService>();
        services.AddSingleton<IEventBusService>(sp => sp.GetRequiredService<EventBusService>());
        services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(sp => sp.GetRequiredService<EventBusService>());
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
    }

    private static void ConfigureUtils(IServiceCollection services)
    {
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
        // Registered through a factory delegate so that the constructor receives the literal true.
        services.AddTransient<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>(_ =>
            new GraphApiRetryPolicyFactory(true));
    }
    
    private static void ConfigureOneDriveRequestsFactories(IServiceCollection services)
    {
        services.AddTransient<IGraphServiceClientFactory, GraphServiceClientFactory>();
        services.AddTransient<IUsersRequestsFactory, UsersRequestsFactory>();
        services.AddTransient<IGroupsRequestsFactory, GroupsRequestsFactory>();
        services.AddTransient<ISitesRequestsFactory, SitesRequestsFactory>();
        services.AddTransient<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
        services.AddTransient<IDriveRequestsFactory, DriveRequestsFactory>();
    }

    private static async Task Shutdown()
    {
        Log.Information("Initiated shut down...");

        // The token is cancelled before StopAsync, so work observing it is signalled before the
        // host stops its services.
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync();
            _host.Dispose();
        }

        Log.Information("Shut down completed.");

        // Ends the process with exit code 0 after the host is disposed. This also raises
        // ProcessExit, and cancelling the already cancelled token again has no effect.
        Environment.Exit(0);
    }
}
