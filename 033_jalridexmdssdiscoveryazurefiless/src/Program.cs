/*
 * Entry point of the Azure Files discovery service. It loads JSON settings, sets up Serilog,
 * registers the cache, event bus, discovery services and factories in a generic host, and runs two
 * hosted services until shutdown. Ctrl+C stops and disposes the host and then exits the process.
 * Process exit only cancels the token passed to RunAsync. Start-up failures are logged as fatal
 * and set exit code 1.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdss.azurefiles;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using Serilog;
using StackExchange.Redis;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal static class Program
    {
        /// <summary>
        /// Static so that the Ctrl+C handler can reach the host; it stays null until Build
        /// succeeds.
        /// </summary>
        private static IHost _host;
        /// <summary>
        /// Shared by RunAsync and both shutdown paths; cancelling it ends the awaited run.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();

        public static async Task Main()
        {
            // appsettings.json is required and reloaded on change; the file named after
            // ASPNETCORE_ENVIRONMENT is optional.
            var serviceConfigurationData = new ConfigurationBuilder()
                .AddJsonFile(@"appsettings.json", false, true)
                .AddJsonFile($@"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();

            // The logger is built before the host, so errors raised while building it can still be
            // logged in the catch below.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(serviceConfigurationData).CreateLogger();

            try
            {
                _host = new HostBuilder().ConfigureServices((_, services) =>
                {
                    ConfigureCache(services);
                    ConfigureEventBus(services);
                    ConfigureUtils(services);
                    ConfigureServices(services);
                    ConfigureFactories(services);
                    ConfigureLogging(services);

                    services.AddHostedService<DiscoveryServiceHostedService>();
                    // Both hosted services run inside the same host and stop with it.
                    services.AddHostedService<StorageRequestsHandler>();
                }).UseConsoleLifetime().Build();

                Console.CancelKeyPress += async (_, _) =>
                {
                    await Shutdown().ConfigureAwait(false);
                };
                // On process exit only the token is cancelled, leaving RunAsync to stop the host.
                AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

                // This await returns only after the host has stopped.
                await _host.RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to start azure files discovery service!");
                Environment.ExitCode = 1;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        private static void ConfigureCache(IServiceCollection services)
        {
            var redisOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
            // SyncTimeout is in milliseconds, so synchronous Redis calls wait up to 10 seconds.
            redisOptions.SyncTimeout = 10000;
            // The connection is opened once, during registration, and the same instance is
            // registered as a singleton, so every CacheWrapper shares it.
            var redis = ConnectionMultiplexer.Connect(redisOptions);
            services.AddSingleton<IConnectionMultiplexer>(redis);
            services.AddSingleton<ICacheWrapper>(provider => new CacheWrapper(provider.GetRequiredService<IConnectionMultiplexer>()));
            services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
            services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
        }

        private static void ConfigureFactories(IServiceCollection services)
        {
            services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
            services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
            services.AddTransient<IAzureFilesClientFactory, AzureFilesClientFactory>();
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
            services.AddTransient<IPresignedUrlService, PresignedUrlService>();
            services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
            services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
            // The only singleton in this group; each of the other services gets a new instance per
            // resolution.
            services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
        }

        private static void ConfigureEventBus(IServiceCollection services)
        {
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            // One EventBusService singleton backs both interfaces below, so they resolve to the
            // same instance.
            services.AddSingleton<EventBusService>();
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

            // The token is cancelled before StopAsync, and the host is disposed only after it has
            // stopped.
            Cts.Cancel();
            if (_host != null)
            {
                await _host.StopAsync().ConfigureAwait(false);
                _host.Dispose();
            }

            Log.Information("Shut down completed.");
            Environment.Exit(0);
        }
    }
}
