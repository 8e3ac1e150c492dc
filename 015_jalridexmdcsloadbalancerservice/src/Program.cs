/*
 * Builds and runs a generic host for the load balancer service. Main reads JSON configuration,
 * sets up Serilog from it, registers the hosted service and its dependencies through the Configure
 * helpers, then runs the host until Cts is cancelled. Ctrl+C and process exit both call Shutdown,
 * which cancels Cts and then stops and disposes the host. The Redis connection is opened
 * synchronously during registration, before the host starts.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.data.layer;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;
using StackExchange.Redis;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.load.balancer.service
{
    internal static class Program
    {
        /// <summary>
        /// Shared by Main and Shutdown: cancelling it is what ends the RunAsync call in Main.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();
        private static IHost _host;

        public static async Task Main()
        {
            IConfigurationRoot configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json",
                    optional: true, reloadOnChange: true)
                .Build();
            // Set before the host is built, so the static Log used in Shutdown is configured
            // whichever way shutdown starts.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
            _host = new HostBuilder().ConfigureServices((_, services) =>
            {
                services.AddHostedService<LoadBalancerHostedService>();
                services.AddSingleton<ILoadBalancerService, LoadBalancerService>();

                ConfigureCache(services);
                ConfigureEventBus(services);
                ConfigureDbProviders(services);
                ConfigureLoadBalancers(services);
                ConfigureUtils(services);
            }).UseConsoleLifetime().Build();
            // These handlers are async void lambdas, so the event returns at the first await
            // inside Shutdown rather than when it completes.
            Console.CancelKeyPress += async (_, _) => { await Shutdown().ConfigureAwait(false); };
            AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown().ConfigureAwait(false); };
            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }

        internal static void ConfigureCache(IServiceCollection services)
        {
            ConfigurationOptions redisOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
            // Milliseconds, so synchronous Redis calls may wait 10 seconds instead of the library
            // default of 5.
            redisOptions.SyncTimeout = 10000;
            IConnectionMultiplexer connectionMultiplexer = ConnectionMultiplexer.Connect(redisOptions);

            // Registered as an existing instance, so every consumer receives this one connection.
            services.AddSingleton(connectionMultiplexer);
            services.AddSingleton<ICacheWrapper, CacheWrapper>();
            services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
            services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
        }

        internal static void ConfigureDbProviders(IServiceCollection services)
        {
            // Fully qualified because StackExchange.Redis, also imported, declares its own
            // IDatabase, which would make the bare name ambiguous.
            services.AddTransient<jalridex.mdcs.data.layer.IDatabase, MongoDatabase>();
            services.AddSingleton<ICorePoolProvider, CorePoolProvider>();
            services.AddSingleton<IFileProvider, FileProvider>();
            services.AddSingleton<IMetaDefenderCoreProvider, MetaDefenderCoreProvider>();
        }

        internal static void ConfigureEventBus(IServiceCollection services)
        {
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            services.AddSingleton<IEventBusService, EventBusService>();
        }

        internal static void ConfigureLoadBalancers(IServiceCollection services)
        {
            services.AddSingleton<ICorePoolLoadBalancerManager, CorePoolLoadBalancerManager>();
        }

        internal static void ConfigureUtils(IServiceCollection services)
        {
            services.AddTransient<IGenericProviderRetryPolicy, GenericProviderRetryPolicy>();
        }

        // Reached from the handlers above; once the process is exiting, Environment.Exit there would
        // wait for that exit, so none is called (cancelling Cts ends RunAsync in Main).
        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");

            // Cancels before StopAsync, so Main's RunAsync starts ending even while the host is
            // still being stopped here.
            Cts.Cancel();
            if (_host is not null)
            {
                await _host.StopAsync().ConfigureAwait(false);
                _host.Dispose();
            }

            Log.Information("Shut down completed.");
        }
    }
}
