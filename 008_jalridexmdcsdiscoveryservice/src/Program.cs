/*
 * Builds the generic host, registers the discovery service and its dependencies, and runs until
 * shut down. Shutdown can come from Ctrl+C, from process exit or from a bus event. Each of these
 * routes goes through Shutdown, which cancels the token RunAsync waits on, stops and disposes the
 * host, and exits unless the process is already exiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.smb.client;
using jalridex.mdcs.box;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service
{
    internal static class Program
    {
        /// <summary>
        /// Cancelled by Shutdown to end the RunAsync wait in Main; the source is created once and
        /// never replaced.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();
        /// <summary>
        /// Set once in Main and null until Build returns, which Shutdown checks.
        /// </summary>
        private static IHost _host;

        public static async Task Main()
        {
            // The ConfigureServices callback runs during Build, so all registrations exist before
            // the host starts and DiscoveryServiceHostedService can resolve IDiscoveryService with
            // its constructor arguments.
            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    // DB
                    ConfigureEventBus(services);
                    ConfigureDbProviders(services);

                    // Audit
                    ConfigureAudit(services);

                    // Storages
                    ConfigureStorageClientFactories(services);
                    ConfigureBoxRequests(services);

                    // AzureBlob
                    ConfigureAzureBlobFactories(services);

                    // Logging
                    ConfigureLogging(services);

                    // Discovery
                    ConfigureStorageHandlers(services);
                    ConfigureUtils(services);
                    ConfigureDiscoveryFactories(services);
                    ConfigureManagers(services);

                    // As a singleton, one DiscoveryService and its two cancellation maps are
                    // shared by every event handler for the life of the process.
                    services.AddSingleton<IDiscoveryService, DiscoveryService>();
                    services.AddSingleton<IFileIdentityServiceFactory, FileIdentityServiceFactory>();
                    // The hosted service is what calls OnStarted; without it, no event handlers
                    // are subscribed.
                    services.AddHostedService<DiscoveryServiceHostedService>();
                })
                .UseConsoleLifetime()
                .Build();

            // An async event handler returns to the code that raised the event at its first await,
            // so Shutdown continues in the background after the handler has returned.
            Console.CancelKeyPress += async (_, _) =>
            {
                await Shutdown().ConfigureAwait(false);
            };

            // Environment.Exit inside ProcessExit would wait for the exit already under way, so this
            // path does the shutdown work without it.
            AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown(false).ConfigureAwait(false); };

            // RunAsync returns only after the host has stopped, so the handlers above are attached
            // before it. Cancelling Cts ends this wait.
            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }

        private static void ConfigureDiscoveryFactories(IServiceCollection services)
        {
            services.AddSingleton<IAwsSdkDiscoveryFactory, AwsSdkDiscoveryFactory>();
            services.AddSingleton<IBoxDiscoveryFactory, BoxDiscoveryFactory>();
            services.AddSingleton<IOneDriveDiscoveryFactory, OneDriveDiscoveryFactory>();
            services.AddSingleton<ISmbDiscoveryFactory, SmbDiscoveryFactory>();
            services.AddSingleton<IAzureBlobDiscoveryFactory, AzureBlobDiscoveryFactory>();
            services.AddSingleton<ISmbDiscoveryStrategyFactory, SmbDiscoveryStrategyFactory>();
            services.AddSingleton<IItemsProcessorFactory, StorageItemsProcessorFactory>();
        }

        private static void ConfigureUtils(IServiceCollection services)
        {
            services.AddSingleton<IDiscoveryErrorHandler, DiscoveryErrorHandler>();
            services.AddSingleton<IFileApi, FileApi>();
            services.AddSingleton<IManagedAesFactory, ManagedAesFactory>();
            services.AddSingleton<IGenericProviderRetryPolicy, GenericProviderRetryPolicy>();
            // These three retry factories are built by explicit lambdas that pass true to their
            // constructors, rather than letting the container choose a constructor.
            services.AddSingleton<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>(_ =>
                new GraphApiRetryPolicyFactory(true));
            services.AddSingleton<ISmbApiRetryPolicyFactory, SmbApiRetryPolicyFactory>(_ =>
                new SmbApiRetryPolicyFactory(true));
            services.AddSingleton<IBoxRetryPolicyFactory, BoxRetryPolicyFactory>(_ => new BoxRetryPolicyFactory(true));
        }

        private static void ConfigureStorageClientFactories(IServiceCollection services)
        {
            services.AddSingleton<IAmazonClientFactory, AmazonClientFactory>();
            services.AddSingleton<IBoxClientFactory, BoxClientFactory>();

            ConfigureOneDriveFactories(services);

            services.AddSingleton<ISmbClientFactory, SmbClientFactory>();
            services.AddSingleton<IAzureBlobClientFactory, AzureBlobClientFactory>();
        }

        private static void ConfigureBoxRequests(IServiceCollection services)
        {
            // Transient, so each resolution yields a new request factory.
            services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
            services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
            services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
            services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
        }

        private static void ConfigureOneDriveFactories(IServiceCollection services)
        {
            services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();
            services.AddSingleton<IExplorerFactory, ExplorerFactory>();
            services.AddSingleton<IUsersRequestsFactory, UsersRequestsFactory>();
            services.AddSingleton<IGroupsRequestsFactory, GroupsRequestsFactory>();
            services.AddSingleton<ISitesRequestsFactory, SitesRequestsFactory>();
            services.AddSingleton<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
            services.AddSingleton<IDriveRequestsFactory, DriveRequestsFactory>();
        }

        private static void ConfigureAzureBlobFactories(IServiceCollection services)
        {
            services.AddSingleton<IAzureBlobRequestsFactory, AzureBlobRequestsFactory>();
            services.AddTransient<IBlobUploadRequestsFactory, BlobUploadRequestsFactory>();
        }

        private static void ConfigureLogging(IServiceCollection services)
        {
            services.AddSingleton<ILogAggregatorFactory, LogAggregatorFactory>();
        }

        /// <summary>
        /// StorageHandlerService is the IStorageHandlerService that DiscoveryService calls for
        /// every run.
        /// </summary>
        private static void ConfigureStorageHandlers(IServiceCollection services)
        {
            services.AddSingleton<IStorageHandlerServiceFactory, StorageHandlerServiceFactory>();
            services.AddSingleton<IStorageHandlerService, StorageHandlerService>();
        }

        private static void ConfigureAudit(IServiceCollection services)
        {
            services.AddSingleton<IProcessLogService, ProcessLogService>();
            // 016's audit services publish on the newer bus (041), connected once on first use.
            services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusFactory>(_ =>
            {
                // The bus is created by blocking on CreateEventBus inside the factory lambda.
                // Because the registration is a singleton, this runs once, on the first resolution
                // of this IEventBusFactory, and that resolution blocks until creation finishes.
                var factory = new jalridex.mdss.eventbus.common.EventBusFactory();
                // The config is built from this name; it is not read anywhere in this file.
                factory.CreateEventBus(new jalridex.mdss.eventbus.common.EventBusConfig("RABBITMQ_DISCOVERY_PREFETCH_COUNT")).GetAwaiter().GetResult();
                return factory;
            });
            services.AddSingleton<ITenantProvider, TenantProvider>();
            services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusTenantProvider, jalridex.mdss.eventbus.common.EventBusTenantProvider>();
        }

        private static void ConfigureDbProviders(IServiceCollection services)
        {
            // MongoDatabase is the single IDatabase shared by the providers registered below.
            services.AddSingleton<IDatabase, MongoDatabase>();
            services.AddSingleton<IFileProvider, FileProvider>();
            services.AddSingleton<IFileIdentityProvider, FileIdentityProvider>();
            services.AddSingleton<IScanProvider, ScanProvider>();
            services.AddSingleton<IStorageProvider, StorageProvider>();
            services.AddScoped<IScanCacheProvider, ScanCacheProvider>();
        }

        private static void ConfigureEventBus(IServiceCollection services)
        {
            // This IEventBusFactory carries the events that DiscoveryService subscribes to; the
            // audit bus above is a separate registration under a different IEventBusFactory type.
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            services.AddSingleton<IEventBusService, EventBusService>();
        }

        private static void ConfigureManagers(IServiceCollection services)
        {
            services.AddScoped<IScanCacheManager, ScanCacheManager>();
        }

        /// <summary>
        /// Public so the bus-driven ShutDownService handler can stop the process. It cancels Cts
        /// first so RunAsync in Main unblocks, then stops and disposes the host, then exits with
        /// code 0 unless the process is already exiting. Environment.Exit means code after the
        /// await in Main never runs on this path.
        /// </summary>
        public static async Task Shutdown(bool exitProcess = true)
        {
            ServiceLogger.Log(LoggerName.Both, "Initiated shut down...");
            // Cancelling first lets RunAsync in Main return even if stopping the host below is
            // slow or throws.
            Cts.Cancel();

            // _host is null only if Shutdown runs before Build has returned in Main.
            if (_host != null)
            {
                // Stopping the host calls each hosted service's StopAsync.
                // DiscoveryServiceHostedService's version does nothing, so this call does not
                // touch the cancellation maps in DiscoveryService.
                await _host.StopAsync();

                // Disposing the host disposes the container and the disposable singletons it
                // created.
                _host.Dispose();
            }

            ServiceLogger.Log(LoggerName.Both, "Shut down completed.");

            // ProcessExit passes false; every other caller uses the default and exits with code 0
            // here.
            if (exitProcess) Environment.Exit(0);
        }
    }
}
