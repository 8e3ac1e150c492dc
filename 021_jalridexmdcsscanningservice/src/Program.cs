/*
 * Starts the scanning service and publishes scan pool refresh events. Main sets a bootstrap
 * logger, then creates the event bus and declares the scanning fanout queues before the host
 * exists. It registers caching, bus adapters, scanning logic, MediatR handlers, PostgreSQL-backed
 * repositories, the load balancer and telemetry in the host's container. It then ensures the
 * schema for three database contexts and runs the host until the shared cancellation source fires.
 * Shutdown cancels that source, stops the host, disposes the bus factory, flushes the log and
 * exits with Environment.ExitCode. RefreshScanPoolEventPublisher publishes deletions straight to
 * the bus, and for other actions first fetches the pool through MediatR.
 */
using Amazon;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.scanning;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.optel;
using jalridex.mdss.oracle;
using jalridex.mdcs.logging.client;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.scanning.service
{
    /// <summary>
    /// Holds process-wide startup and shutdown state in static fields, because the console and
    /// process-exit handlers reach Shutdown without access to Main's locals.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Holds the name of a setting, not a count. The string is handed as is to EventBusConfig,
        /// and the lookup happens there.
        /// </summary>
        private const string RabbitScanningPrefetchCount = "RABBITMQ_SCANNING_PREFETCH_COUNT";
        /// <summary>
        /// Passed to EnableRetryOnFailure for all four Npgsql contexts registered in
        /// ConfigureProviders, so changing it changes the retry limit for every context.
        /// </summary>
        private const int PostgreSqlMaxRetryCount = 5;

        /// <summary>
        /// Assigned only when Build succeeds. If startup fails earlier, it stays null, and Shutdown
        /// checks for that.
        /// </summary>
        private static IHost _host;
        /// <summary>
        /// One token source serves bus creation, queue setup, schema checks and host.RunAsync.
        /// Shutdown cancels and disposes it, so it cannot be reused afterwards.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();
        /// <summary>
        /// Created before the host so the same instance can be registered in the container and
        /// disposed explicitly in Shutdown.
        /// </summary>
        private static EventBusFactory _eventBusFactory;
        /// <summary>
        /// Lets Shutdown run its body once, even when Ctrl+C, process exit and the startup-failure
        /// path all call it.
        /// </summary>
        private static bool _isShuttingDown;

        /// <summary>
        /// Startup order matters: logger, then event bus and queues, then host build, then schema
        /// checks, then shutdown hooks, then run. Any exception before RunAsync finishes lands in
        /// the catch block.
        /// </summary>
        public static async Task Main(string[] args)
        {
            try
            {
                // Set first so the Fatal entry in the catch block has a logger, even when the
                // failure comes before the host is built.
                Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());

                // Create and configure the event bus (infrastructure concern, stays here)
                _eventBusFactory = new EventBusFactory();
                // Bus settings are built from the prefetch setting name declared above.
                var connection = new EventBusConfig(RabbitScanningPrefetchCount);

                // If the broker cannot be reached here, the exception skips host creation entirely
                // and the process exits with code 1 through the catch block.
                await _eventBusFactory.CreateEventBus(connection, Cts.Token);
                // Queues are declared before any hosted service or handler starts, so consumers
                // never start against undeclared queues.
                await _eventBusFactory.GetEventBusInstance().InitializeQueues(ScanningFanoutQueues.GetSubscriberOptions(), ScanningFanoutQueues.GetPublisherOptions(), Cts.Token);

                // CreateDefaultBuilder supplies the standard configuration and logging sources.
                // The lambda below only adds registrations and runs once during Build.
                _host = Host.CreateDefaultBuilder(args)
                    .ConfigureServices((ctx, services) =>
                    {
                        // Infrastructure
                        services.ConfigureCache(ctx.HostingEnvironment);
                        // Registered as a pre-built instance, and the container does not dispose
                        // instances it did not create. That is why Shutdown disposes the factory
                        // itself.
                        services.AddSingleton<IEventBusFactory>(_eventBusFactory);

                        // Adapters (framework-specific)
                        services.AddSingleton<IEventBusService, EventBusService>();
                        // Scoped, so each scope resolves its own tenant provider. Services that
                        // read TenantId must be resolved inside the scope that carries the tenant.
                        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
                        // Started by RunAsync and stopped by StopAsync in Shutdown.
                        services.AddHostedService<ScanningServiceHostedService>();
                        // Transient, so every resolution builds a new stream service.
                        services.AddTransient<IGetObjectStreamService, GetObjectStreamService>();
                        // Registered by its concrete type. Every consumer that asks for this
                        // dictionary type gets this single instance, which makes it shared state
                        // across all singletons that take it.
                        services.AddSingleton(new ConcurrentDictionary<string, CancellationTokenSource>());
                        // Exposes the system clock through injection, so consumers get time from
                        // the container rather than reading it statically.
                        services.AddSingleton(TimeProvider.System);

                        // Core logic
                        services.AddSingleton<IScanningService, ScanningService>();
                        // The scanning core services are singletons and live for the whole host
                        // lifetime.
                        services.AddSingleton<IScanInstanceService, ScanInstanceService>();
                        services.AddSingleton<IScanPoolService, ScanPoolService>();
                        services.AddSingleton<IEventHandler<ObjectReadyForScanEvent>, ObjectReadyForScanEventHandler>();
                        services.AddSingleton<IScanningTelemetryService, ScanningTelemetryService>();

                        // Services from other Contexts
                        services.AddTransient<IObjectIdentityService, ObjectIdentityService>();

                        // These extension calls add the client registrations for cloud storage,
                        // FTP and the SDK client used for file sources.
                        services.AddAwsClientDependencies();
                        services.AddFtpClientDependencies();
                        services.AddOracleSdkClientDependencies();

                        // MediatR setup
                        ConfigureMediatR(services);

                        // Factories
                        ConfigureFactories(services);

                        // Providers
                        ConfigureProviders(services);

                        // Utils
                        ConfigureUtils(services);

                        // LoadBalancer
                        ConfigureLoadBalancer(services);

                        // Publishers
                        ConfigurePublishers(services);

                        // Pipelines
                        ConfigurePipelines(services);

                        // Log services
                        ConfigureLogServices(services);

                        // Audit
                        ConfigureAudit(services);

                        // Registers HTTP clients for regular requests and for uploads.
                        services.AddMdssHttpClient();
                        services.AddMdssHttpUploadClient();

                        // Telemetry is registered last, after the components it observes.
                        services.AddMdssTelemetry();
                    })
                    .ConfigureSerilog(Extensions.GetServiceName(Assembly.GetExecutingAssembly()))
                    .UseConsoleLifetime()
                    .Build();

                // A scope is needed because the DbContexts are registered as scoped. Disposing the
                // scope releases the contexts before the host starts running.
                using (var scope = _host.Services.CreateScope())
                {
                    // Schemas are ensured in the order Common, Files, Scanning. A failure in any
                    // of them aborts startup before RunAsync.
                    await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                    await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                    await scope.ServiceProvider.GetRequiredService<ScanningDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                }

                // Both handlers route into the same Shutdown, which the _isShuttingDown flag keeps
                // from running twice.
                Console.CancelKeyPress += async (a, b) => await Shutdown();
                AppDomain.CurrentDomain.ProcessExit += async (a, b) => await Shutdown();

                // Returns when the host stops, either through its own console lifetime or because
                // Shutdown cancelled Cts.
                await _host.RunAsync(Cts.Token);
            }
            catch (Exception e)
            {
                // Reached for any startup exception and for an exception thrown out of RunAsync.
                Log.Fatal(e, "Service cannot be started");
                // Set before Shutdown because Shutdown ends the process with
                // Environment.Exit(Environment.ExitCode).
                Environment.ExitCode = 1;
                await Shutdown();
            }
        }

        /// <summary>
        /// Registers the file API as transient.
        /// </summary>
        private static void ConfigureUtils(IServiceCollection services)
        {
            services.AddTransient<IFileApi, FileApi>();
        }

        /// <summary>
        /// Builds one Npgsql data source per database, with pool sizes from environment variables,
        /// then registers the DbContexts and the repositories and cached providers that use them.
        /// </summary>
        private static void ConfigureProviders(IServiceCollection services)
        {
            // TryParse returns false when the variable is missing or not an integer. For example,
            // COMMONDBCONTEXT_MAX_POOL_SIZE set to "abc" falls back to the default of 5. Min and
            // max are not checked against each other.
            var hasCommonMin = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var commonDbCtxMinPoolSize);
            var hasCommonMax = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var commonDbCtxMaxPoolSize);
            // This data source is also passed to CrossTenantCommonDbContext, so both contexts draw
            // from one connection pool.
            var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(
                minPoolSize: hasCommonMin ? commonDbCtxMinPoolSize : 1,
                maxPoolSize: hasCommonMax ? commonDbCtxMaxPoolSize : 5);

            var hasFilesMin = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var filesDbCtxMinPoolSize);
            var hasFilesMax = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var filesDbCtxMaxPoolSize);
            var dataSourceFiles = DataSourceBuilder.BuildContextDataSource(
                minPoolSize: hasFilesMin ? filesDbCtxMinPoolSize : 1,
                maxPoolSize: hasFilesMax ? filesDbCtxMaxPoolSize : 5);

            var hasScanningMin = int.TryParse(Environment.GetEnvironmentVariable("SCANNINGDBCONTEXT_MIN_POOL_SIZE"), out var scanningDbCtxMinPoolSize);
            var hasScanningMax = int.TryParse(Environment.GetEnvironmentVariable("SCANNINGDBCONTEXT_MAX_POOL_SIZE"), out var scanningDbCtxMaxPoolSize);
            // The scanning pool defaults to a maximum of 4, against 5 for the other two.
            var dataSourceScanning = DataSourceBuilder.BuildContextDataSource(
                minPoolSize: hasScanningMin ? scanningDbCtxMinPoolSize : 1,
                maxPoolSize: hasScanningMax ? scanningDbCtxMaxPoolSize : 4);

            // Both the context and its options are scoped. NoTracking means entities from queries
            // are not tracked, so an update must attach its entity explicitly before saving.
            services.AddDbContext<CommonDbContext>(options => options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceCommon, a =>
                {
                    // With a retrying execution strategy, EF Core rejects user-started
                    // transactions unless they run inside the strategy's Execute method.
                    a.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            services.AddDbContext<FilesDbContext>(options => options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceFiles, a =>
                    {
                        a.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                    })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // This cross-tenant context reuses dataSourceCommon rather than a data source of its
            // own.
            services.AddDbContext<CrossTenantCommonDbContext>(options => options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceCommon, a =>
                {
                    a.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            services.AddDbContext<ScanningDbContext>(options => options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceScanning, a =>
                    {
                        a.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                    })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // Scoped repositories resolved in the same scope share that scope's DbContext
            // instances.
            services.AddScoped<IScanInstanceRepository, ScanInstanceRepository>();
            services.AddScoped<IScanPoolRepository, ScanPoolRepository>();
            services.AddScoped<ITenantProvider, TenantProvider>();
            services.AddScoped<ITenantRepository, TenantRepository>();
            services.AddScoped<IFileRepository, FileRepository>();
            services.AddScoped<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
            services.AddScoped<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationStatsProjectionHelper>();
            services.AddScoped<IFileVersionRepository, FileVersionRepository>();
            services.AddScoped<IObjectIdentityRepository, ObjectIdentityRepository>();
            services.AddScoped<ICoreScanResultRepository, CoreScanResultRepository>();
            services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
            services.AddScoped<IObjectRemediationActionRepository, ObjectRemediationActionRepository>();
            services.AddScoped<IArchiveCoreScanResultRepository, ArchiveCoreScanResultRepository>();
            // The cached providers mix lifetimes: the file, pool and instance providers are
            // scoped, while the scan, workflow and storage read providers are transient.
            services.AddScoped<IWriteThroughCachedProvider<FileDto>, FileCachedProvider>();
            services.AddScoped<ICachedProvider<ScanPoolDto>, ScanPoolCachedProvider>();
            services.AddScoped<ICachedProvider<ScanInstanceDto>, ScanInstanceCachedProvider>();
            services.AddTransient<IReadCachedProvider<ScanDto>, ScanCachedProvider>();
            services.AddTransient<IReadCachedProvider<WorkflowDto>, WorkflowCachedProvider>();
            services.AddTransient<IReadCachedProvider<NewStorage>, StorageCachedProvider>();
            services.AddScoped<ISettingsRepository, SettingsRepository>();
            services.AddScoped<ICoreEnginesInformationRepository, CoreEnginesInformationRepository>();
        }

        /// <summary>
        /// Registers encryption, HTTP, gRPC, downloader, REST and scan factories.
        /// </summary>
        private static void ConfigureFactories(IServiceCollection services)
        {
            services.AddManagedAesFactoryWithStoredKey();
            services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            // A singleton, so channels in the pool outlive the transient downloader factories that
            // use them.
            services.AddSingleton<IGrpcChannelPool, GrpcChannelPool>();
            services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
            services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
            services.AddTransient<IDownloadHandlersFactory, DownloadHandlersFactory>();
            services.AddSingleton<IRestClientFactory, RestClientFactory>();
            services.AddSingleton<IScanFactory, ScanFactory>();
        }

        /// <summary>
        /// Collects the handler assemblies and registers the request pipelines explicitly before
        /// MediatR scans for handlers.
        /// </summary>
        private static void ConfigureMediatR(IServiceCollection services)
        {
            var mediatRAssemblies = new List<Assembly> { Assembly.GetExecutingAssembly() };
            // Adds the scanning-instance assemblies on top of this executing assembly. Handlers in
            // any other assembly are not found by the scan.
            mediatRAssemblies.AddRange(ScanningInstancesMediatRAssemblies.Assemblies);

            // These pipelines are registered by hand as transient, so each resolution gets a new
            // pipeline.
            services.AddTransient<IPipeline<GetScanningDataPipelineRequest, GetScanningDataPipelineResponse>, GetScanningDataPipeline>();
            services.AddTransient<IPipeline<GetScanInstanceWithLoadDataPipelineRequest, GetScanInstanceWithLoadDataPipelineResponse>, GetScanInstanceWithLoadDataPipeline>();
            services.AddTransient<IPipeline<GetScanInstancePipelineRequest, GetScanInstancePipelineResponse>, GetScanInstancePipeline>();
            services.AddTransient<IPipeline<GetScanInstanceHealthStatusQueryPipelineRequest, GetScanInstanceHealthStatusQueryPipelineResponse>, GetScanInstanceHealthStatusQueryPipeline>();
            services.AddTransient<IPipeline<InitiateScanCommandPipelineRequest, InitiateScanCommandResponse>, InitiateScanCommandPipeline>();
            services.AddTransient<IPipeline<TestScanInstanceCommandPipelineRequest, TestScanInstanceCommandPipelineResponse>, TestScanInstanceCommandPipeline>();
            services.AddTransient<IPipeline<GetScanResultsQueryPipelineRequest, GetScanResultsQueryResponse>, GetScanResultsQueryPipeline>();

            // Registers every MediatR handler found in the collected assemblies.
            services.AddMediatR(cfg => {
                cfg.RegisterServicesFromAssemblies(mediatRAssemblies.ToArray());
            });
        }

        /// <summary>
        /// Registers the load balancer parts. All are singletons except the manager, which is
        /// transient and resolved anew each time.
        /// </summary>
        private static void ConfigureLoadBalancer(IServiceCollection services)
        {
            services.AddSingleton<IScanPoolLoadBalancerLogger, ScanPoolLoadBalancerLogger>();
            services.AddSingleton<ILoadBalancerLocalCache, LoadBalancerLocalCache>();
            services.AddSingleton<ILoadBalancerService, LoadBalancerService>();
            services.AddTransient<IScanPoolLoadBalancerManager, ScanPoolLoadBalancerManager>();
            services.AddSingleton<IScanPoolLoadBalancer, ScanPoolLoadBalancer>();
        }

        private static void ConfigurePipelines(IServiceCollection services)
        {
            // Pipelines for updating and adding scan instances and for reading their status.
            services.AddTransient<IUpdateScanInstancePipeline, UpdateScanInstancePipeline>();
            services.AddTransient<IAddScanInstanceCommandPipeline, AddScanInstanceCommandPipeline>();
            services.AddTransient<IGetScanInstanceStatusPipeline, GetScanInstanceStatusPipeline>();
        }

        private static void ConfigurePublishers(IServiceCollection services)
        {
            // Scoped, because it depends on the scoped tenant provider for TenantId.
            services.AddScoped<IRefreshScanPoolEventPublisher, RefreshScanPoolEventPublisher>();
        }

        private static void ConfigureLogServices(IServiceCollection services)
        {
            // Scoped log services, one instance per scope.
            services.AddScoped<IScanInstanceLogService, ScanInstanceLogService>();
            services.AddScoped<IScanPoolLogService, ScanPoolLogService>();
        }

        private static void ConfigureAudit(IServiceCollection services)
        {
            // The process log service is transient.
            services.AddTransient<IProcessLogService, ProcessLogService>();
        }

        /// <summary>
        /// Stops in order: cancel the token, stop the host, dispose the bus, flush logging, exit.
        /// Each step depends on the one before it.
        /// </summary>
        private static async Task Shutdown()
        {
            // A second call returns at once. The first call ends the process, so the second call
            // never waits on it.
            if (_isShuttingDown)
            {
                return;
            }

            _isShuttingDown = true;

            Log.Information("Initiated shut down...");
            // Cancelling before disposing lets RunAsync and the other token holders see the
            // cancellation. Disposing first would leave the token in an unusable state for them.
            await Cts.CancelAsync();
            Cts.Dispose();

            if (_host != null)
            {
                // Hosted services get up to 10 seconds to stop before the host is disposed.
                await _host.StopAsync(TimeSpan.FromSeconds(10));
                _host.Dispose();
            }

            // Null-conditional because the factory is null if creating the bootstrap logger threw
            // first.
            _eventBusFactory?.Dispose();

            Log.Information("Shut down completed.");
            // Buffered log entries are written before Environment.Exit ends the process.
            await Log.CloseAndFlushAsync();

            // The process exits with Environment.ExitCode, which the startup failure path sets
            // to 1.
            Environment.Exit(Environment.ExitCode);
        }
    }

    /// <summary>
    /// Publishes refresh scan pool events based on the action type.
    /// For deletion: publishes immediately with only the ScanPoolId (no distributed calls needed).
    /// For create/update: retrieves the pool via driving port first, then publishes.
    /// </summary>
    internal sealed class RefreshScanPoolEventPublisher : IRefreshScanPoolEventPublisher
    {
        /// <summary>
        /// Sends the single-pool query for create and update actions.
        /// </summary>
        private readonly MediatR.IMediator _mediator;
        private readonly IEventBusService _eventBusService;
        /// <summary>
        /// Supplies the tenant ID stamped on every published event.
        /// </summary>
        private readonly IEventBusTenantProvider _eventBusTenantProvider;

        /// <summary>
        /// All three dependencies come from the container. This publisher is registered as scoped,
        /// so the tenant provider belongs to the caller's scope.
        /// </summary>
        public RefreshScanPoolEventPublisher(
            MediatR.IMediator mediator,
            IEventBusService eventBusService,
            IEventBusTenantProvider eventBusTenantProvider)
        {
            _mediator = mediator;
            _eventBusService = eventBusService;
            _eventBusTenantProvider = eventBusTenantProvider;
        }

        /// <summary>
        /// Publishes one event per call, or none when a non-delete action cannot load the pool.
        /// </summary>
        public async System.Threading.Tasks.Task PublishRefreshScanPoolEvent(
            string scanPoolId,
            ScanPoolActionType scanPoolActionType,
            CancellationToken cancellationToken = default)
        {
            // Checked before any branch, so a cancelled call publishes nothing.
            cancellationToken.ThrowIfCancellationRequested();

            // For deletion: publish minimal stub immediately - no need to fetch pool data
            if (scanPoolActionType == ScanPoolActionType.Delete)
            {
                // The delete event carries only ScanPoolId, action type and tenant, and its
                // ScanPool is left unset.
                await _eventBusService.PublishRefreshScanPoolEvent(
                     new RefreshScanPoolEvent { ScanPoolId = scanPoolId, ScanPoolActionType = scanPoolActionType, TenantId = _eventBusTenantProvider.TenantId },
                     cancellationToken);
                return;
            }

            // For create/update: retrieve the pool first, then publish
            var getScanPoolResponse = await _mediator.Send(new GetSingleScanPoolQueryRequest
            {
                SingleScanPoolFilter = new SingleScanPoolFilter { ScanPoolId = scanPoolId }
            }, cancellationToken);

            // On a non-success result or a null pool, the method returns normally without
            // publishing, and the caller gets no error.
            if (getScanPoolResponse.Result != HandlerResponse.ResultType.Success ||
                getScanPoolResponse.ScanPool == null)
            {
                return;
            }

            // The event carries the pool loaded just above together with the requested action
            // type.
            await _eventBusService.PublishRefreshScanPoolEvent(
                new RefreshScanPoolEvent
                {
                    ScanPoolId = scanPoolId,
                    ScanPool = getScanPoolResponse.ScanPool,
                    ScanPoolActionType = scanPoolActionType,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
        }
    }
}
