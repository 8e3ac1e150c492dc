/*
 * Entry point of the Google Cloud discovery service. It loads configuration, sets up Serilog, and
 * registers cache, event bus, discovery services, factories and utilities in the container. It
 * then runs two hosted services, DiscoveryServiceHostedService and StorageRequestsHandler. The
 * static token source is shared by the ProcessExit handler and by Shutdown, and its token is the
 * one RunAsync watches, so cancelling it ends the host.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.googlecloud;
using Serilog;
using StackExchange.Redis;

namespace jalridex.mdss.discovery.googlecloud.service;


internal static class Program
{
    private static readonly CancellationTokenSource Cts = new();
    private static IHost? _host;

    public static async Task Main()
    {
        // appsettings.json is required, and both files reload on change. The environment-specific
        // file, named from ASPNETCORE_ENVIRONMENT, is optional and overrides the base values
        // because it is added later.
        IConfigurationRoot config = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", false, true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json",
                true, true).Build();

        // The logger is built before the try so the catch below can record startup failures with
        // it.
        Log.Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(config)
            .CreateLogger();

        try
        {
            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    ConfigureCache(services);
                    ConfigureEventBus(services);
                    ConfigureServices(services);
                    ConfigureLogging(services);
                    ConfigureFactories(services);
                    ConfigureUtils(services);

                    services.AddHostedService<DiscoveryServiceHostedService>();
                    services.AddHostedService<StorageRequestsHandler>();
                })
                .UseConsoleLifetime()
                .Build();

            // Ctrl+C runs the full Shutdown sequence, while process exit only cancels the token
            // that RunAsync is waiting on.
            Console.CancelKeyPress += async (_, _) =>
            {
                await Shutdown().ConfigureAwait(false);
            };

            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Any exception from building or running the host ends here and becomes exit code 1.
            // The finally flushes buffered log events either way.
            Log.Fatal(exception, "Unable to start Google Cloud Discovery service");
            Environment.ExitCode = 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    private static void ConfigureCache(IServiceCollection services)
    {
        // The Redis connection is opened while services are registered, so startup waits on it.
        // SyncTimeout 10000 gives synchronous calls 10 seconds.
        var configurationOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
        configurationOptions.SyncTimeout = 10000;
        var multiplexer = ConnectionMultiplexer.Connect(configurationOptions);

        // One multiplexer instance is shared by every consumer, and the singleton CacheWrapper
        // wraps that same instance.
        services.AddSingleton<IConnectionMultiplexer>(multiplexer);
        services.AddSingleton<ICacheWrapper>(provider => new CacheWrapper(provider.GetRequiredService<IConnectionMultiplexer>()));
        services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
        services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
    }

    private static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        services.AddSingleton<EventBusService>();
        // Both interfaces resolve to the one concrete EventBusService singleton. Registering each
        // interface with its own implementation type would create two separate instances.
        services.AddSingleton<IEventBusService>(sp => sp.GetRequiredService<EventBusService>());
        services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(sp => sp.GetRequiredService<EventBusService>());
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
        services.AddTransient<IServiceAccountService, ServiceAccountService>();
        // Unlike the transient services above, CancellationEventHandler is a singleton, so every
        // consumer shares one instance and its state.
        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
    }

    private static void ConfigureFactories(IServiceCollection services)
    {
        services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
        services.AddTransient<IGoogleCloudClientFactory, GoogleCloudClientFactory>();
        services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
        services.AddTransient<IRestClientFactory, RestClientFactory>();
        services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
    }

    private static void ConfigureUtils(IServiceCollection services)
    {
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
    }
    private static async Task Shutdown()
    {
        Log.Information($"Initiated shut down...");
        // Order matters: cancel the run token, stop the host, dispose it, then force the process
        // to exit with code 0.
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync().ConfigureAwait(false);
            _host.Dispose();
        }

        Log.Information($"Shut down completed.");
        Environment.Exit(0);
    }
}
