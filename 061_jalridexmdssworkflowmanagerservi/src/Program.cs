/*
 * Boots the workflow manager service. It builds the event bus and declares its fanout queues
 * before the host exists, so that ConfigureEventBus can register the already-built factory as a
 * singleton. The host's container then receives caches, domain services, log services, database
 * contexts, MediatR handlers, pipelines and hosted services. The three database schemas are then
 * ensured in one scope, and the host runs under the shared cancellation token. Ctrl+C, process
 * exit and a startup exception all lead to Shutdown, which cancels that token, stops the host,
 * disposes the event bus, flushes logs and ends the process.
 */
using jalridex.mdcs.common;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Hosting;
using Npgsql;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdcs.scanning;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// This class represents the entry point for this application
    /// </summary>
    /// In this app we use Dependency Injection container the application to create and manage the lifetime of the Workflow Manager Service.
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Program")]
    internal static class Program
    {
        /// <summary>
        /// Shared by event-bus creation, queue initialisation, schema setup and RunAsync; Shutdown
        /// cancels it and then disposes it, so anything still holding the token sees cancellation.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();
        /// <summary>
        /// Passed as-is to EventBusConfig; the shown code never reads this setting itself.
        /// </summary>
        private const string RabbitWorkflowManagerPrefetchCount = "RABBITMQ_WORKFLOWMANAGER_PREFETCH_COUNT";
        /// <summary>
        /// Applied to all four DbContexts through EnableRetryOnFailure, so each database operation
        /// gets up to five retries of transient failures before the exception escapes.
        /// </summary>
        private const int PostgreSqlMaxRetryCount = 5;
        /// <summary>
        /// Null until Build succeeds; Shutdown checks it because a failure during event-bus setup
        /// reaches Shutdown before any host exists.
        /// </summary>
        private static IHost? _host;
        /// <summary>
        /// Created in Main before the host and given to the container as a ready-made instance, so
        /// the container does not dispose it; Shutdown does that explicitly.
        /// </summary>
        private static EventBusFactory _eventBusFactory;
        /// <summary>
        /// Makes Shutdown run its body once, although Ctrl+C, ProcessExit and the catch block can
        /// each call it, and the Environment.Exit at the end of Shutdown itself raises ProcessExit.
        /// </summary>
        private static bool _isShuttingDown;

        /// <summary>
        /// The main method to start this service.
        /// </summary>
        /// <param name="args">Hosting args</param>
        public static async Task Main(string[] args)
        {
            try
            {
                // Set up bootstrap logger
                Serilog.Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());

                // Create rabbitMq options
                _eventBusFactory = new EventBusFactory();
                var eventBusConfig = new EventBusConfig(RabbitWorkflowManagerPrefetchCount);
                // The event bus must exist before the host is built, because ConfigureEventBus
                // registers this instance; a failure here goes straight to the catch block and to
                // Shutdown with no host.
                await _eventBusFactory.CreateEventBus(eventBusConfig, Cts.Token);

                // Queues are declared with the workflow manager's subscriber and publisher options
                // before RunAsync starts any hosted service that could consume or publish.
                await _eventBusFactory.GetEventBusInstance().InitializeQueues(
                    WorkflowManagerFanoutQueues.GetSubscriberOptions(),
                    WorkflowManagerFanoutQueues.GetPublisherOptions(),
                    Cts.Token);
                
                _host = Host.CreateDefaultBuilder(args)
                    .ConfigureServices((ctx, services) =>
                    {
                        services.ConfigureCache(ctx.HostingEnvironment);
                        ConfigureServices(services);
                        ConfigureLogServices(services);
                        ConfigureEventBus(services);
                        ConfigureDbProviders(services);
                        ConfigureFactories(services);
                        ConfigureMediatR(services);
                        ConfigurePipelines(services);
                        ConfigureAudit(services);
                        services.AddSingleton<IWorkflowManagerService, WorkflowManagerService>();
                        services.AddSingleton<IWorkflowManagerTelemetryService, WorkflowManagerTelemetryService>();
                        // Hosted services start in registration order when RunAsync runs, so the
                        // workflow manager service starts before the heartbeat publisher.
                        services.AddHostedService<WorkflowManagerServiceHostedService>();
                        services.AddHostedService<ExecutorHeartbeatPublisherService>();
                        services.AddMdssHttpClient();
                        services.AddMdssTelemetry();
                    })
                    .ConfigureSerilog(Extensions.GetServiceName(Assembly.GetExecutingAssembly()))
                    .UseConsoleLifetime()
                    .Build();

                // Ctrl+C and process exit both lead to Shutdown, which ends with
                // Environment.Exit(Environment.ExitCode). These handlers are async void, so the event does not wait
                // for them to finish.
                Console.CancelKeyPress += async (_, _) =>
                {
                    await Shutdown();
                };

                AppDomain.CurrentDomain.ProcessExit += async (_, _) =>
                {
                    await Shutdown();
                };

                // Creates the workflow-manager tables and the common and files tables on a new database.
                using (var scope = _host.Services.CreateScope())
                {
                    // Schemas are ensured after Build but before RunAsync, so no hosted service
                    // reaches the database before its tables exist; the three calls run one after
                    // another and the scope disposes the contexts afterwards.
                    await scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                    await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                    await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                }

                // Completes when the host stops; cancelling Cts from Shutdown is one way to end
                // it.
                await _host.RunAsync(Cts.Token);
            }
            catch (Exception ex) when // https://github.com/dotnet/runtime/issues/60600
                (ex is not HostAbortedException && !string.Equals(ex.Source,
                    "Microsoft.EntityFrameworkCore.Design", StringComparison.Ordinal))
            {
                // The filter excludes HostAbortedException and exceptions whose source is the EF
                // Core design-time assembly, so those propagate out of Main without being logged
                // as fatal or passing through Shutdown.
                Log.Fatal(ex, "Unable to start Workflow Manager service");
                // A failed start also goes through Shutdown, which exits the process with code 1.
                Environment.ExitCode = 1;
                await Shutdown();
            }
        }
        
        private static void ConfigureAudit(IServiceCollection services)
        {
            // Transient, so every consumer, including the scoped pipelines, gets its own instance.
            services.AddTransient<IProcessLogService, ProcessLogService>();
        }

        private static void ConfigurePipelines(IServiceCollection services)
        {
            // Pipelines are scoped, which lets them depend on scoped services such as
            // IEventBusTenantProvider (used by DeleteScheduledScanPipeline) and the DbContexts
            // registered in ConfigureDbProviders.
            services.AddScoped<IRefreshWorkflowSupportedTechnologiesPipeline,  RefreshWorkflowSupportedTechnologiesPipeline>();
            services.AddScoped<IRefreshAllWorkflowsSupportedTechnologiesPipeline,  RefreshAllWorkflowsSupportedTechnologiesPipeline>();
            services.AddScoped<IAddScanInstanceValidationPipeline,  AddScanInstanceValidationPipeline>();
            services.AddScoped<IUpdateScanInstanceValidationPipeline,  UpdateScanInstanceValidationPipeline>();
            services.AddScoped<IDeleteScanInstanceValidationPipeline,  DeleteScanInstanceValidationPipeline>();
            services.AddScoped<IImportScanInstanceValidationPipeline,  ImportScanInstanceValidationPipeline>();
            services.AddScoped<IAddScanPoolValidationPipeline,  AddScanPoolValidationPipeline>();
            services.AddScoped<IUpdateScanPoolValidationPipeline,  UpdateScanPoolValidationPipeline>();
            services.AddScoped<IDeleteScanPoolValidationPipeline,  DeleteScanPoolValidationPipeline>();
            services.AddScoped<IImportScanPoolValidationPipeline,  ImportScanPoolValidationPipeline>();
            services.AddScoped<IDeleteScheduledScanPipeline,  DeleteScheduledScanPipeline>();
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // In the Development environment the default host validates scopes and rejects a
            // singleton that takes a scoped dependency, such as a DbContext or ITenantProvider,
            // directly.
            services.AddSingleton<IWorkflowService, WorkflowService>();
            services.AddSingleton<IRemediationsService, RemediationsService>();
            services.AddSingleton<IEncryptionService, EncryptionService>();
            services.AddSingleton<IScanCleanupJobHandler, ScanCleanupJobHandler>();
            services.AddSingleton<IActiveJobTracker, ActiveJobTracker>();
            services.AddSingleton<IObjectIdentityCleanupJobHandler, ObjectIdentityCleanupJobHandler>();
            services.AddSingleton<IFilePartitionCleanupJobHandler, FilePartitionCleanupJobHandler>();
            services.AddSingleton<IScanManagerService, ScanManagerService>();
            services.AddSingleton<IScanInstanceService,  ScanInstanceService>();
            services.AddSingleton<IScanPoolService,  ScanPoolService>();
            // Four implementations share this interface (and four share the scan-pool one below):
            // a consumer taking an IEnumerable receives all four in registration order, while a
            // single injection gets the last one registered.
            services.AddScoped<IWorkflowValidationOperationHandler, AddScanInstanceValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationOperationHandler, UpdateScanInstanceValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationOperationHandler, DeleteScanInstanceValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationOperationHandler, ImportScanInstanceValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationScanPoolOperationHandler, AddScanPoolValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationScanPoolOperationHandler, UpdateScanPoolValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationScanPoolOperationHandler, DeleteScanPoolValidationOperationHandler>();
            services.AddScoped<IWorkflowValidationScanPoolOperationHandler, ImportScanPoolValidationOperationHandler>();
            // Event handlers are transient, so each resolution creates a fresh handler; only
            // OnDemandReprocessEvent is registered with a response type,
            // OnDemandReprocessRpcResponse.
            services.AddTransient<IEventHandler<StatisticsAcknowledgementEvent>, StatisticsOrchestratorEventHandler>();
            services.AddTransient<IEventHandler<TriggerStatisticsOrchestrationEvent>, TriggerStatisticsOrchestrationEventHandler>();
            services.AddTransient<IEventHandler<OnDemandReprocessEvent, OnDemandReprocessRpcResponse>, OnDemandReprocessEventHandler>();
            services.AddTransient<IEventHandler<StorageUpdatedEvent>, StorageUpdatedEventHandler>();
            services.AddTransient<IEventHandler<AccountUpdatedEvent>, AccountUpdatedEventHandler>();
            services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            services.AddSingleton<ITechnologiesStatusHelper, TechnologiesStatusHelper>();
            services.AddScoped<ICloudRtpPollingLimitValidator, CloudRtpPollingLimitValidator>();
            services.AddScoped<IObjectIdentitiesCleanupService, ObjectIdentitiesCleanupService>();
            services.AddScoped<IFilePartitionCleanupService, FilePartitionCleanupService>();
        }

        private static void ConfigureLogServices(IServiceCollection services)
        {
            // Scoped like the DbContexts, so a log service resolved within one scope shares that
            // scope's contexts.
            services.AddScoped<IWorkflowLogService, WorkflowLogService>();
            services.AddScoped<IScanLogService, ScanLogService>();
            services.AddScoped<IWorkflowTechnologiesLogService, WorkflowTechnologiesLogService>();
            services.AddScoped<IRemediationLogService, RemediationLogService>();
        }
        
        private static void ConfigureMediatR(IServiceCollection services)
        {
            // Handlers are scanned from this assembly and from ScanningInstancesMediatRAssemblies,
            // so a request sent by a pipeline may be handled in either.
            var mediatRAssemblies = new List<Assembly> { Assembly.GetExecutingAssembly() };
            mediatRAssemblies.AddRange(ScanningInstancesMediatRAssemblies.Assemblies);
            services.AddMediatR(cfg =>
            {
                cfg.RegisterServicesFromAssemblies(mediatRAssemblies.ToArray());
                // An open generic behavior, so it wraps every request/response pair; transient
                // lifetime gives a new instance per resolution.
                cfg.AddOpenBehavior(typeof(RequestLoggingPipelineBehavior<,>), ServiceLifetime.Transient);
            });
        }

        private static void ConfigureDbProviders(IServiceCollection services)
        {
            services.AddScoped<ITenantProvider, TenantProvider>();

            // Create application scoped data sources. Singleton will throw an exception because you can't inject
            // scoped TenantProvider into singletons. Create a single data source builder for both contexts since
            // both contexts will have the same application level config.
            var commonDbContextMinPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var minSizeValue) ? minSizeValue : 1;
            // Each pool size falls back to its default when the variable is unset or not an
            // integer: an unset COMMONDBCONTEXT_MAX_POOL_SIZE makes TryParse fail and yields 5,
            // while "8" yields 8.
            var commonDbContextMaxPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var maxSizeValue) ? maxSizeValue : 5;
            var filesDbContextMinPoolSize = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var filesMinSizeValue) ? filesMinSizeValue : 1;
            var filesDbContextMaxPoolSize = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var filesMaxSizeValue) ? filesMaxSizeValue : 5;
            var workflowDbContextMinPoolSize = int.TryParse(Environment.GetEnvironmentVariable("WORKFLOWDBCONTEXT_MIN_POOL_SIZE"), out var workflowMinSizeValue) ? workflowMinSizeValue : 1;
            // The workflow database defaults to a maximum of 4 connections, one fewer than the
            // default of 5 for the common and files databases.
            var workflowDbContextMaxPoolSize = int.TryParse(Environment.GetEnvironmentVariable("WORKFLOWDBCONTEXT_MAX_POOL_SIZE"), out var workflowMaxSizeValue) ? workflowMaxSizeValue : 4;
            // One data source per database; the common one is also used by
            // CrossTenantCommonDbContext below, so both common contexts draw from the same pool.
            var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(commonDbContextMinPoolSize, commonDbContextMaxPoolSize);
            var dataSourceFiles = DataSourceBuilder.BuildContextDataSource(filesDbContextMinPoolSize, filesDbContextMaxPoolSize);
            var dataSourceWorkflow = DataSourceBuilder.BuildContextDataSource(workflowDbContextMinPoolSize, workflowDbContextMaxPoolSize);

            // Each context is configured the same way: retry-exception logging, Npgsql on its own
            // data source with retries, and no-tracking queries by default, so entities read
            // through it are not change-tracked unless a query opts in. The context and its
            // options are both scoped.
            services.AddDbContext<CommonDbContext>((options) =>
                    options.LogExecutionStrategyRetryException().UseNpgsql(
                        dataSourceCommon,
                        b =>
                        {
                            b.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                        }
                    ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
            
            services.AddDbContext<FilesDbContext>((options) =>
                    options.LogExecutionStrategyRetryException().UseNpgsql(
                        dataSourceFiles,
                        b =>
                        {
                            b.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                        }
                    ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
            
            services.AddDbContext<WorkflowManagerDbContext>((options) =>
                    options.LogExecutionStrategyRetryException().UseNpgsql(
                        dataSourceWorkflow,
                        b =>
                        {
                            b.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                        }
                    ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);

            services.AddDbContext<CrossTenantCommonDbContext>((options) =>
                    options.LogExecutionStrategyRetryException().UseNpgsql(
                        dataSourceCommon,
                        b =>
                        {
                            b.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                        }
                    ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);

            services.AddScoped<IFileRepository, FileRepository>();
            services.AddScoped<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
            services.AddScoped<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationStatsProjectionHelper>();
            services.AddScoped<IDailyScanStatsRepository, DailyScanStatsRepository>();
            services.AddScoped<IObjectIdentityRepository, ObjectIdentityRepository>();
            services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
            services.AddScoped<IWorkflowRepository, WorkflowRepository>();
            services.AddScoped<IFiltersRepository, FiltersRepository>();
            services.AddScoped<IScanWorkflowSnapshotRepository, ScanWorkflowSnapshotRepository>();
            services.AddScoped<IWorkflowStatisticsRepository, WorkflowStatisticsRepository>();
            services.AddScoped<IScanRepository, ScanRepository>();
            services.AddScoped<IRemediationsRepository, RemediationsRepository>();
            // Registered by concrete type only, so consumers must ask for
            // MoveCopyRemediationConfigUpdater itself.
            services.AddScoped<MoveCopyRemediationConfigUpdater>();
            services.AddScoped<IScheduledScanRepository, ScheduledScanRepository>();
            services.AddScoped<ISettingsRepository, SettingsRepository>();
            services.AddScoped<IEventsRepository, EventsRepository>();
            services.AddScoped<ITenantRepository, TenantRepository>();
            services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
            services.AddScoped<ICachedProviderFactory, CachedProviderFactory>();
            services.AddScoped<ICachedProvider<ScanDto>, ScanCachedProvider>();
            services.AddScoped<IReadCachedProvider<NewStorage>, StorageCachedProvider>();
            services.AddScoped<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
            services.AddScoped<IReadCachedProvider<ScanPoolDto>, ScanPoolCachedProvider>();
            services.AddScoped<IReadCachedProvider<ScanInstanceDto>, ScanInstanceCachedProvider>();
        }

        private static void ConfigureFactories(IServiceCollection services)
        {
            services.AddManagedAesFactoryWithStoredKey();
        }
        
        private static void ConfigureEventBus(IServiceCollection services)
        {
            // Relies on Main having created _eventBusFactory already; ConfigureServices callbacks
            // run during Build, which comes after CreateEventBus.
            services.AddSingleton<IEventBusFactory>(_eventBusFactory);
            services.AddSingleton<IEventBusService, EventBusService>();
            // Scoped, so each scope resolves its own tenant provider; DeleteScheduledScanPipeline
            // reads TenantId from it when it publishes.
            services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
        }

        private static async Task Shutdown()
        {
            // Second and later calls return at once; for example, Environment.Exit below raises
            // ProcessExit, whose handler arrives here and returns.
            if (_isShuttingDown)
            {
                return;
            }

            _isShuttingDown = true;

            Log.Information("Initiated shut down...");

            // Cancelling first lets everything waiting on Cts.Token, including RunAsync, begin to
            // unwind before the host is stopped.
            await Cts.CancelAsync();
            Cts.Dispose();

            if (_host != null)
            {
                // Hosted services get at most ten seconds to stop before the host is disposed.
                await _host.StopAsync(TimeSpan.FromSeconds(10));
                _host.Dispose();
            }

            // Disposed after the host, so hosted services have stopped before the event bus they
            // may use goes away.
            _eventBusFactory?.Dispose();

            Log.Information("Shut down completed.");
            // Flushing before Environment.Exit makes sure buffered log events, including a fatal
            // startup error, are written out.
            await Log.CloseAndFlushAsync();
            // After a failed start the exit code is 1, because the catch block in Main set it
            // before calling Shutdown.
            Environment.Exit(Environment.ExitCode);
        }
    }
}
