/*
 * Starts the remediations service. It first creates the event bus and declares its fanout queues,
 * then builds a generic host whose container gets that same bus factory along with caching,
 * MediatR, database contexts, repositories, cached providers and remediation handlers. The Files
 * and Common database schemas are ensured inside a temporary scope before the host runs. Ctrl+C,
 * process exit and a startup failure all lead into one guarded routine. That routine cancels the
 * shared token, stops the host, releases the bus and flushes logs before ending the process.
 */
using System.Data.Common;
using System.Reflection;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.remediations.service
{
    internal static class Program
    {
        /// <summary>
        /// Passed to EventBusConfig as a variable name, not a value; this class never reads that
        /// variable itself.
        /// </summary>
        private const string RabbitRemediationsPrefetchCount = "RABBITMQ_REMEDIATIONS_PREFETCH_COUNT";
        /// <summary>
        /// Shared retry limit: each of the three database contexts retries transient failures up to
        /// five times.
        /// </summary>
        private const int PostgreSqlMaxRetryCount = 5;
        /// <summary>
        /// Used for bus creation, queue setup, schema checks and the host run; Shutdown cancels and
        /// disposes it, so it cannot be used after that.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();
        private static IHost? _host;
        private static EventBusFactory? _eventBusFactory;
        /// <summary>
        /// Set on the first Shutdown call so that later calls from the other exit paths return at
        /// once.
        /// </summary>
        private static bool _isShuttingDown;

        public static async Task Main(string[] args)
        {
            try
            {
                // The bootstrap logger lets startup failures be logged before the host's own
                // Serilog setup is built.
                Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());
                _eventBusFactory = new EventBusFactory();
                var eventBusConfig = new EventBusConfig(RabbitRemediationsPrefetchCount);

                // The bus is created and its queues declared before the host exists, so a failure
                // here goes to the catch block with _host still null, and Shutdown then skips the
                // host steps.
                await _eventBusFactory.CreateEventBus(eventBusConfig, Cts.Token);
                await _eventBusFactory.GetEventBusInstance().InitializeQueues(
                    RemediationsCentralFanoutQueues.GetSubscriberOptions(),
                    RemediationsCentralFanoutQueues.GetPublisherOptions(), Cts.Token);

                _host = Host.CreateDefaultBuilder(args)
                    .ConfigureServices((ctx, services) =>
                    {
                        services.ConfigureCache(ctx.HostingEnvironment);
                        services.AddHostedService<RemediationsHostedService>();
                        ConfigureMediatR(services);
                        ConfigureProviders(services);
                        ConfigureRemediationHandlers(services);
                        // Registers the instance already created above, so services use that
                        // connected bus rather than building a new factory.
                        services.AddSingleton<IEventBusFactory>(_eventBusFactory);
                        services.AddSingleton<IEventBusService, EventBusService>();
                        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
                        // This is a separate singleton registration from IEventBusService, so the
                        // container creates two distinct EventBusService instances, one per
                        // interface.
                        services.AddSingleton<IGetTelemetryEventBusService, EventBusService>();
                        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
                        services.AddTransient<IInitRemediationDataHelper, InitRemediationDataHelper>();
                        services.AddSingleton<IRemediationsService, RemediationsService>();
                        services.AddSingleton<IRemediationTelemetryService, RemediationTelemetryService>();
                        services.AddSingleton<IDatabaseOperationsService, DatabaseOperationsService>();
                        services.AddSingleton<IRemediationCompletedService, RemediationCompletedService>();
                        services.AddTransient<IObjectIdentityHelper, ObjectIdentityHelper>();
                        services.AddTransient<IObjectRemediationLogService, ObjectRemediationLogService>();
                        services.AddTransient<IObjectInformationRetriever, ObjectInformationRetriever>();
                        services.AddTransient<IRemediationHandlerManagerFactory, RemediationHandlerManagerFactory>();
                        services.AddTransient<IProcessLogService, ProcessLogService>();
                        services.AddManagedAesFactoryWithStoredKey();
                        services.AddScoped<IFileProcessingCompletionService, FileProcessingCompletionService>();
                        services.AddMdssTelemetry();
                    })
                    .UseConsoleLifetime()
                    .ConfigureSerilog(Assembly.GetExecutingAssembly().GetServiceName())
                    .Build();

                // The contexts are registered as scoped, so they are resolved from a short-lived
                // scope that disposes them once both schemas are ensured, before the host starts.
                using (var scope = _host.Services.CreateScope())
                {
                    await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                    await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                }

                Console.CancelKeyPress += async (_, _) => await Shutdown();
                AppDomain.CurrentDomain.ProcessExit += async (_, _) => await Shutdown();
                // Runs until the host stops or until Shutdown cancels Cts.
                await _host.RunAsync(Cts.Token);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to start Remediations service");
                Environment.ExitCode = 1;
                await Shutdown();
            }
        }

        /// <summary>
        /// All handlers are transient, so each resolution yields a new instance.
        /// </summary>
        private static void ConfigureRemediationHandlers(IServiceCollection services)
        {
            services.AddTransient<IAllowedFileRemediationHandler, AllowedFileRemediationHandler>();
            services.AddTransient<IBlockedFileRemediationHandler, BlockedFileRemediationHandler>();
            services.AddTransient<ISanitizedRemediationHandler, SanitizedFileRemediationHandler>();
            services.AddTransient<IObjectTaggerHandler, ObjectTaggerHandler>();
            services.AddTransient<IScanFileVersionsRemediationHandler, ScanFileVersionsRemediationHandler>();
            services.AddTransient<IDiscoveredFileRemediationHandler, DiscoveredFileRemediationHandler>();
        }

        private static void ConfigureProviders(IServiceCollection services)
        {
            // maxPoolSizeCommon is read from COMMONDBCONTEXT_MIN_POOL_SIZE and passed as the first
            // argument, while COMMONDBCONTEXT_MAX_POOL_SIZE supplies the second. A value that is
            // missing, non-numeric or outside the int range fails int.TryParse and falls back, so
            // unset variables give (1, 5).
            var maxPoolSizeCommon = int.TryParse(
                Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var minPool)
                ? minPool
                : 1;
            var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(
                maxPoolSizeCommon,
                int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var maxPool)
                    ? maxPool
                    : 5
            );

            // Same pattern for the files data source with the FILESDBCONTEXT_ variables and the
            // same fallbacks of 1 and 5; this data source is separate from the common one.
            var maxPoolSizeFiles = int.TryParse(
                Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var minFilesPool)
                ? minFilesPool
                : 1;
            var dataSourceFiles = DataSourceBuilder.BuildContextDataSource(
                maxPoolSizeFiles,
                int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var maxFilesPool)
                    ? maxFilesPool
                    : 5
            );

            services.AddDbContext<CommonDbContext>(
                options =>
                {
                    // Queries default to no-tracking, so returned entities are not change-tracked,
                    // and edits are only persisted if they are attached or updated explicitly
                    // before SaveChanges.
                    options.LogExecutionStrategyRetryException()
                        .UseNpgsql(dataSourceCommon,
                            o => { o.EnableRetryOnFailure(PostgreSqlMaxRetryCount); }
                        ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
                },
                contextLifetime: ServiceLifetime.Scoped,
                optionsLifetime: ServiceLifetime.Scoped
            );

            services.AddDbContext<FilesDbContext>(
                options =>
                {
                    options.LogExecutionStrategyRetryException()
                        .UseNpgsql(dataSourceFiles,
                            o => { o.EnableRetryOnFailure(PostgreSqlMaxRetryCount); }
                        ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
                },
                contextLifetime: ServiceLifetime.Scoped,
                optionsLifetime: ServiceLifetime.Scoped
            );

            services.AddScoped<ITenantProvider, TenantProvider>();

            // Reuses dataSourceCommon, so this context and CommonDbContext draw connections from
            // the same data source and its pool settings.
            services.AddDbContext<CrossTenantCommonDbContext>(
                options =>
                {
                    options.LogExecutionStrategyRetryException()
                        .UseNpgsql(dataSourceCommon,
                            o => { o.EnableRetryOnFailure(PostgreSqlMaxRetryCount); }
                        ).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
                },
                contextLifetime: ServiceLifetime.Scoped,
                optionsLifetime: ServiceLifetime.Scoped
            );

            // Repositories
            services.AddScoped<IFileRepository, FileRepository>();
            services.AddScoped<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
            services.AddScoped<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationStatsProjectionHelper>();
            services.AddScoped<IFileVersionRepository, FileVersionRepository>();
            services.AddScoped<IObjectIdentityRepository, ObjectIdentityRepository>();
            services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
            services.AddScoped<ICoreScanResultRepository, CoreScanResultRepository>();
            services.AddScoped<IObjectRemediationActionRepository, ObjectRemediationActionRepository>();


            services.AddTransient<IRemediationStatusCachedProvider, RemediationStatusCachedProvider>();
            services.AddScoped<IWriteThroughCachedProvider<FileDto>, FileCachedProvider>();
            services.AddTransient<IReadCachedProvider<ScanDto>, ScanCachedProvider>();
            services.AddTransient<IReadCachedProvider<NewStorage>, StorageCachedProvider>();
            services.AddTransient<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
            services.AddTransient<IReadCachedProvider<WorkflowDto>, WorkflowCachedProvider>();


            services.AddScoped<ISettingsRepository, SettingsRepository>();
        }

        private static void ConfigureMediatR(IServiceCollection services)
        {
            services.AddMediatR(cfg =>
            {
                // Only handlers in this executing assembly are discovered.
                cfg.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
                // Registered as an open generic, so the logging behavior is closed over each
                // request and response type sent through the MediatR pipeline, with a new instance
                // per resolution.
                cfg.AddOpenBehavior(typeof(RequestLoggingPipelineBehavior<,>), ServiceLifetime.Transient);
            });
        }

        private static async Task Shutdown()
        {
            if (_isShuttingDown)
            {
                return;
            }

            _isShuttingDown = true;
            Log.Information("Initiated shut down...");
            // Cancelling first signals RunAsync and all work on Cts.Token to stop; the source is
            // disposed immediately afterwards, so nothing can use it later.
            await Cts.CancelAsync();
            Cts.Dispose();

            if (_host is not null)
            {
                // Hosted services get at most ten seconds to stop before the host is disposed.
                await _host.StopAsync(TimeSpan.FromSeconds(10));
                _host.Dispose();
            }

            // Disposed after the host, so hosted services stop while the bus still exists; it is
            // null if startup failed before the factory was created.
            _eventBusFactory?.Dispose();
            Log.Information("Shut down completed");
            // Buffered log entries are flushed here because Environment.Exit would otherwise end
            // the process before they are written.
            await Log.CloseAndFlushAsync();
            // Exits with the current exit code, which a startup failure sets to non-zero.
            Environment.Exit(Environment.ExitCode);
        }
    }
}
