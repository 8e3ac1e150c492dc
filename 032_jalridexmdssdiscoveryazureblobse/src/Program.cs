/*
 * Entry point that loads JSON configuration, sets up the Serilog logger, registers every service
 * in the dependency container, and runs the generic host until it is cancelled. The host runs two
 * hosted services, DiscoveryServiceHostedService and StorageRequestsHandler. The static _host and
 * Cts are shared by Main, the Ctrl+C handler and the process-exit handler. Any exception during
 * setup or run is logged as fatal and sets exit code 1.
 */
using StackExchange.Redis;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Settings.Configuration;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal static class Program
    {
        private static IHost _host;
        private static readonly CancellationTokenSource Cts = new();
        public static async Task Main()
        {
            // appsettings.json is required; the file for the current environment is optional. If
            // ASPNETCORE_ENVIRONMENT is unset, the optional name becomes "appsettings..json" and
            // is skipped when it is absent.
            var configurationBuilder = new ConfigurationBuilder().AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();

            // The logger is built before the host so that failures while building the host can
            // still be logged.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom
                .Configuration(configurationBuilder)
                .CreateLogger();

            try
            {
                _host = new HostBuilder()
                    .ConfigureServices((_, services) =>
                    {
                        // The cache connection is opened while the host is being built, so an
                        // exception thrown by Connect goes to the fatal-log catch below.
                        ConfigureCache(services);
                        ConfigureServices(services);
                        ConfigureEventBus(services);
                        ConfigureUtils(services);
                        ConfigureFactories(services);
                        ConfigureLogging(services);
                        services.AddHostedService<DiscoveryServiceHostedService>();
                    })
                    .UseConsoleLifetime()
                    .Build();

                // Ctrl+C runs the full Shutdown, which ends the process through
                // Environment.Exit(0).
                Console.CancelKeyPress += async (o, a) => { await Shutdown().ConfigureAwait(false); };
                // On process exit the token is only cancelled, which lets RunAsync stop the host.
                AppDomain.CurrentDomain.ProcessExit += (o, a) => Cts.Cancel();

                await _host.RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to start Azure Blob Discovery service");
                Environment.ExitCode = 1;
            }
            finally
            {
                // Flushes buffered log events when Main returns; the Environment.Exit path in
                // Shutdown does not come back here.
                Log.CloseAndFlush();
            }
        }

        private static void ConfigureCache(IServiceCollection services)
        {
            var options = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
            // SyncTimeout is in milliseconds, so synchronous cache calls wait up to 10 seconds.
            options.SyncTimeout = 10000;
            var connectionMultiplexer = ConnectionMultiplexer.Connect(options);

            services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);
            services.AddSingleton<ICacheWrapper>(new CacheWrapper(connectionMultiplexer));
            services
                .AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>()
                .AddTransient<ICacheServiceFactory, CacheServiceFactory>();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IObjectDiscoveredHandler, ObjectDiscoveredHandler>();
            services.AddTransient<IObjectEntryHandler, ObjectEntryHandler>();
            services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();

            services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
            services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();
            services.AddTransient<IDiscoveryService, DiscoveryService>();
            services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();

            services.AddTransient<IPresignedUrlService, PresignedUrlService>();
            services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();
            // Registered as a singleton so that every transient consumer shares one cancellation
            // handler instance.
            services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
            services.AddHostedService<StorageRequestsHandler>();
        }

        private static void ConfigureEventBus(IServiceCollection services)
        {
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            // One EventBusService instance is registered and resolved behind both of the
            // interfaces below.
            services.AddSingleton<EventBusService>();
            services.AddSingleton<IEventBusService>(sp => sp.GetRequiredService<EventBusService>());
            services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(sp => sp.GetRequiredService<EventBusService>());
        }

        private static void ConfigureUtils(IServiceCollection services)
        {
            services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
        }

        private static void ConfigureFactories(IServiceCollection services)
        {
            services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
            services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
            services.AddTransient<IAzureBlobClientFactory, AzureBlobClientFactory>();
        }

        private static void ConfigureLogging(IServiceCollection services)
        {
            services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
        }

        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");
            // The token is cancelled first so RunAsync ends, then the host is stopped and disposed
            // before the process exits with code 0.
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
