/*
 * Entry point of the SMB discovery service. It loads JSON configuration, builds Serilog from it,
 * registers services in the DI container and runs two hosted services until cancelled. Most
 * registrations are transient, so each resolution builds new instances. The Redis connection,
 * cache wrapper, event bus and retry policy factory are singletons shared by all of them. Ctrl+C
 * stops and disposes the host and exits the process, while process exit only cancels the token the
 * host runs with.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdss.caching;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.grpc.client;
using Serilog;
using StackExchange.Redis;

namespace jalridex.mdss.discovery.smb.service;

internal static class Program
{
    private static readonly CancellationTokenSource Cts = new();

    private static IHost? _host;

    public static async Task Main()
    {
        // appsettings.json must exist, while the file named from ASPNETCORE_ENVIRONMENT is
        // optional. Both reload when they change on disk.
        var configurationRoot = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", false, true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true,
                true)
            .Build();

        // The logger is built before the host, so failures while building or running it can still
        // be logged.
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configurationRoot)
            .CreateLogger();

        try
        {
            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    ConfigureCache(services);
                    ConfigureServices(services);
                    ConfigureEventBus(services);
                    ConfigureRetryPolicies(services);
                    ConfigureFactories(services);
                    ConfigureLogging(services);

                    services.AddHostedService<DiscoveryServiceHostedService>();
                    services.AddHostedService<StorageRequestsHandler>();
                })
                .UseConsoleLifetime()
                .Build();

            // Ctrl+C runs the full Shutdown below, which ends with Environment.Exit(0).
            Console.CancelKeyPress += async (_, _) => { await Shutdown().ConfigureAwait(false); };

            // On process exit only the token is cancelled, which ends RunAsync and lets the
            // finally block flush the log.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any exception from building or running the host is logged as fatal and turned into
            // exit code 1.
            Log.Fatal(ex, "Unable to start Smb Discovery service");
            Environment.ExitCode = 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureCache(IServiceCollection services)
    {
        var configuration = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
        // SyncTimeout is in milliseconds, so synchronous Redis calls time out after 10 seconds.
        configuration.SyncTimeout = 10000;

        var redisConnection = ConnectionMultiplexer.Connect(configuration);

        // The single multiplexer is registered both directly and inside the cache wrapper, so
        // every consumer shares one connection.
        services.AddSingleton<IConnectionMultiplexer>(redisConnection);
        services.AddSingleton<ICacheWrapper>(new CacheWrapper(redisConnection));
        services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
        services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
    }


    private static void ConfigureFactories(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
        services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
        services.AddTransient<IGrpcClientFactory, GrpcClientFactory>();
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
        services.AddTransient<IDiscoveryHandlingFactory, ProcessingHandlingFactory>();
    }

    private static void ConfigureRetryPolicies(IServiceCollection services)
    {
        services.AddSingleton<IGrpcApiRetryPolicyFactory>(_ => new GrpcApiRetryPolicyFactory(true));
    }


    private static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        // EventBusService is registered once, and both interfaces below resolve to that same
        // instance and its state.
        services.AddSingleton<EventBusService>();
        services.AddSingleton<IEventBusService>(provider => provider.GetRequiredService<EventBusService>());
        services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(provider => provider.GetRequiredService<EventBusService>());
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryService, DiscoveryService>();
        services.AddTransient<ICancellationEventHandler, CancellationEventHandler>();
        services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
        services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();
        services.AddTransient<IStorageToShareConverter, StorageToShareConverter>();
        services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
        services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();
        services.AddTransient<IObjectDiscoveryHandler, ObjectDiscoveryHandler>();
        services.AddTransient<IObjectEntryHandler, ObjectEntryHandler>();
        services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
    }

    private static async Task Shutdown()
    {
        Log.Information("Initiated shut down...");
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync().ConfigureAwait(false);
            _host.Dispose();
        }

        Log.Information("Shut down completed.");

        // Environment.Exit raises ProcessExit, so the handler registered in Main also runs and
        // cancels Cts again. Cancel on an already cancelled source does nothing.
        Environment.Exit(0);
    }
}
