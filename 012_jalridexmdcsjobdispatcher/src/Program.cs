/*
 * Boots the job dispatcher service. It creates the event bus and its subscriber queues, then
 * builds a generic host whose container holds the Postgres contexts, repositories, MediatR
 * handlers, licensing, Quartz scan scheduling and the jobs. It makes sure the database schemas
 * exist and runs the host until cancelled. The static token source, host and event bus factory are
 * shared between Main, the service registration and Shutdown. Shutdown is reached from Ctrl+C,
 * from process exit or from a fatal start error, and tears everything down in one pass.
 */
using System.Reflection;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.scanning;
using jalridex.mdcs.statistics;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.health.status;
using jalridex.mdss.ocm;
using jalridex.mdss.optel;
using jalridex.mdss.security;
using jalridex.mdss.semaphore;
using jalridex.mdcs.logging.client;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal static class Program
{
    /// <summary>
    /// Passed to EnableRetryOnFailure for every context, so a transient Postgres failure is retried
    /// up to 5 times before the exception reaches the caller.
    /// </summary>
    private const int PostgreSqlMaxRetryCount = 5;
    /// <summary>
    /// A setting name, not a number: EventBusConfig receives this key rather than a prefetch count.
    /// </summary>
    private const string RabbitDispatcherPrefetchCount = "RABBITMQ_DISPATCHER_PREFETCH_COUNT";
    /// <summary>
    /// Shared by the schema setup, RunAsync and Shutdown; cancelling it stops the running host, and
    /// only Shutdown disposes it.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new();
    private static IHost? _host;

    /// <summary>
    /// Static because ConfigureEventBus registers this exact instance, so it must be assigned
    /// before the host is built; Shutdown disposes it near the end.
    /// </summary>
    internal static EventBusFactory? _eventBusFactory;
    /// <summary>
    /// Set by the first Shutdown call so that a second trigger, for example ProcessExit firing
    /// after Ctrl+C, returns at once instead of tearing down twice.
    /// </summary>
    private static bool _isShuttingDown;

    public static async Task Main(string[] args)
    {
        // Fetched before the try block, so a failure here skips the fatal log below. This one
        // default scheduler is captured in ConfigureScanScheduler and handed to every
        // ScanScheduler the container builds.
        var scheduler = await StdSchedulerFactory.GetDefaultScheduler(Cts.Token);

        try
        {
            Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());
                
            // The bus and its subscriber queues come up before the host is built, because
            // ConfigureServices runs inside Build and registers _eventBusFactory, and AddSingleton
            // rejects a null instance.
            _eventBusFactory = new EventBusFactory();
            var config = new EventBusConfig(RabbitDispatcherPrefetchCount);
            await _eventBusFactory.CreateEventBus(config, Cts.Token);
            await _eventBusFactory.GetEventBusInstance()
                .InitializeSubscriberQueues(JobDispatcherFanoutQueues.GetSubscriberOptions(), Cts.Token);
            _host = Host.CreateDefaultBuilder(args)
                .ConfigureServices(
                    (ctx, services) => ConfigureServices(services, ctx.HostingEnvironment, scheduler))
                .ConfigureSerilog(Extensions.GetServiceName(Assembly.GetExecutingAssembly()))
                .UseConsoleLifetime()
                .Build();

            // Both handlers are async void lambdas calling the same Shutdown, which ends the
            // process with Environment.Exit rather than returning to Main.
            Console.CancelKeyPress += async (_, _) =>
            {
                await Shutdown();
            };
            
            AppDomain.CurrentDomain.ProcessExit += async (_, _) =>
            {
                await Shutdown();
            };

            // Creates the tables of the contexts this program reads, and the index of the singleton jobs.
            using (var scope = _host.Services.CreateScope())
            {
                // The contexts are scoped, so they are resolved from a throwaway scope; doing this
                // before RunAsync means no hosted service or job starts against a missing table.
                await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                var jobDispatcherDatabase = scope.ServiceProvider.GetRequiredService<JobDispatcherDbContext>().Database;
                await jobDispatcherDatabase.EnsureSchemaAsync(Cts.Token);
                // Runs on every start and only after the dispatcher schema has been ensured,
                // because the index is built on that schema's table.
                await jobDispatcherDatabase.ExecuteSqlRawAsync(ScheduledJobEntityTypeConfiguration.PendingSingletonIndexSql, Cts.Token);
            }

            await _host.RunAsync(Cts.Token);
        }
        catch (Exception ex)
            when (ex is not HostAbortedException &&
                  !string.Equals(ex.Source, "Microsoft.EntityFrameworkCore.Design", StringComparison.Ordinal))
        {
            Log.Fatal(ex, "Unable to start Job Dispatcher service");
            // Set before Shutdown because Shutdown ends the process with Environment.ExitCode.
            Environment.ExitCode = 1;
            await Shutdown();
        }
    }

    /// <summary>
    /// Called during Build with the scheduler from Main; ConfigureEventBus reads the static
    /// _eventBusFactory, so this must not run before Main has created it.
    /// </summary>
    internal static void ConfigureServices(IServiceCollection services, IHostEnvironment environment, IScheduler scheduler)
    {
        services.ConfigureCache(environment);
        ConfigureMediatR(services);
        ConfigureEventBus(services);
        ConfigureProviders(services);
        ConfigureLicensing(services);
        ConfigureJobs(services);
        ConfigureScanStatsGenerator(services);
        ConfigureScanScheduler(services, scheduler);
        ConfigureManagers(services);
        ConfigureSemaphore(services);
        ConfigureAudit(services);

        services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
        // Built by hand with a ManagedAesFactory from its parameterless constructor, not with the
        // instance AddManagedAesFactoryWithStoredKey registers; only the handler factory comes
        // from the container.
        services.AddTransient<IGraphServiceClientFactory>(provider => new GraphServiceClientFactory(new ManagedAesFactory(), provider.GetRequiredService<IHttpClientHandlerFactory>()));
        // A singleton must not depend on the scoped contexts and repositories registered in
        // ConfigureProviders; the default host checks this in the Development environment and
        // fails at resolve time.
        services.AddSingleton<IJobDispatcherService, JobDispatcherService>();
        services.AddHostedService<JobDispatcherServiceHostedService>();
        services.AddSingleton(TimeProvider.System);
        // A second hosted service next to JobDispatcherServiceHostedService; hosted services are
        // started in the order they are registered.
        services.AddHostedService<ScheduledJobPollerService>();
        services.AddSingleton<IJobDispatcherTelemetryService, JobDispatcherTelemetryService>();
        services.AddMdssHttpClient();
        
        services.AddMdssTelemetry();
    }

    private static void ConfigureMediatR(IServiceCollection services)
    {
        // Handlers are scanned from this assembly and from the assembly lists the OCM, license
        // client and scanning libraries expose, so requests defined in those libraries are handled
        // here too.
        List<Assembly> mediatRAssemblies = [Assembly.GetExecutingAssembly()];
        mediatRAssemblies.AddRange(OcmMediatRAssemblies.Assemblies);
        mediatRAssemblies.AddRange(LicenseClientMediatRAssemblies.Assemblies);
        mediatRAssemblies.AddRange(ScanningInstancesMediatRAssemblies.Assemblies);

        services.AddMediatR(cfg =>
        {
            cfg.RegisterServicesFromAssemblies(mediatRAssemblies.ToArray());
            // An open generic behaviour, so every request, whatever its request and response
            // types, passes through RequestLoggingPipelineBehavior before reaching its handler.
            cfg.AddOpenBehavior(typeof(RequestLoggingPipelineBehavior<,>));
        });
        
        services.AddTransient<ICm10ApiClient, Cm10ApiClient>();
        services.AddTransient<ICm8ApiClient, Cm8ApiClient>();
    }

    private static void ConfigureJobs(IServiceCollection services)
    {
        // Dynamic job factory for creating job instances
        services.AddSingleton<IJobDispatcherJobsFactory>(provider => new JobDispatcherJobsFactory(provider));
        
        // Register all jobs with their specific interfaces
        services.AddTransient<IRtpPollingScanJob, RtpPollingScanJob>();
        services.AddTransient<IDetectFinishedScansJob, DetectFinishedScansJob>();
        services.AddTransient<IDetectFinishedDiscoveryJob, DetectFinishedDiscoveryJob>();
        services.AddTransient<IDetectFinishedRtpDiscoveryJob, DetectFinishedRtpDiscoveryJob>();
        services.AddTransient<IAuditLogsRetentionJob, AuditLogsRetentionJob>();
        services.AddTransient<IReportsRetentionJob, ReportsRetentionJob>();
        services.AddTransient<IRtpHistoryRetentionJob, RtpHistoryRetentionJob>();
        services.AddTransient<IResetStuckProcessesJob, ResetStuckProcessesJob>();
        services.AddTransient<ITokenValidatorJob, TokenValidatorJob>();
        services.AddTransient<IReprocessFailedObjectsJob, ReprocessFailedObjectsJob>();
        services.AddTransient<ILicenseValidateJob, LicenseValidateJob>();
        services.AddTransient<IStatisticsJob, StatisticsJob>();
        services.AddTransient<IWorkflowStatisticsJob, WorkflowStatisticsJob>();
        services.AddTransient<IRefreshWorkflowsTechnologiesJob, RefreshWorkflowsTechnologiesJob>();
        services.AddTransient<IStatisticsRetroactiveJob, StatisticsRetroactiveJob>();
        services.AddTransient<ICm10HeartbeatJob, Cm10HeartbeatJob>();
        services.AddTransient<ICm10ReportJob, Cm10ReportJob>();
        services.AddTransient<ICm8SyncConfigJob, Cm8SyncConfigJob>();
        services.AddTransient<ICm8ReportJob, Cm8ReportJob>();
        services.AddTransient<IScanInstanceHealthStatusJob, ScanInstanceHealthStatusJob>();
        services.AddTransient<IAutodiscoveryAccountItemsJob, AutodiscoveryAccountItemsJob>();
        services.AddTransient<IWorkflowRulesJob, WorkflowRulesJob>();
        services.AddTransient<IDeleteEmptyFoldersJob, DeleteEmptyFoldersJob>();
        services.AddTransient<IGraphSubscriptionJob, GraphSubscriptionJob>();
        services.AddTransient<IReEncryptionSagaCleanupJob, ReEncryptionSagaCleanupJob>();
        services.AddTransient<IDatabasePartitioningJob, DatabasePartitioningJob>();
        services.AddTransient<IThrottleQueueInterrogationJob, ThrottleQueueInterrogationJob>();
    }

    private static void ConfigureLicensing(IServiceCollection services)
    {
        services.AddManagedAesFactoryWithStoredKey();
        services.AddTransient<IKeyGenerator, KeyGenerator>();
        // The licence client and its factory are singletons, while the tenant id provider is
        // scoped, so each scope can resolve its own tenant.
        services.AddSingleton<ILicenseClientFactory, LicenseClientFactory>();
        services.AddSingleton<ILicenseClient, LicenseClient>();
        services.AddScoped<ILicenseTenantIdProvider, LicenseTenantIdProvider>();
    }

    private static void ConfigureProviders(IServiceCollection services)
    {
        services.AddScoped<ITenantProvider, TenantProvider>();
        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
        
        // reen crypt saga 
        services.AddScoped<ReEncryptionSagaOrchestrator>();

        // Pool bounds come from environment variables, and a missing or non-numeric value falls
        // back to the default: with COMMONDBCONTEXT_MAX_POOL_SIZE unset or set to "abc", the
        // result is min 1 and max 5. This data source also backs CrossTenantCommonDbContext, so
        // both contexts draw on one pool.
        var commonDataSource = DataSourceBuilder.BuildContextDataSource(
            int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var commonMinPool)
                ? commonMinPool
                : 1,
            int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var commonMaxPool)
                ? commonMaxPool
                : 5);

        var filesDataSource = DataSourceBuilder.BuildContextDataSource(
            int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var filesMinPool)
                ? filesMinPool
                : 1,
            int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var filesMaxPool)
                ? filesMaxPool
                : 5);

        // Each context gets scoped context and options lifetimes, retries transient failures, and
        // queries untracked with identity resolution. Results are not change-tracked, but rows
        // sharing a key within one query map to one instance. Saving a loaded entity therefore
        // needs an explicit Attach or Update.
        services.AddDbContext<CommonDbContext>(options => options.LogExecutionStrategyRetryException()
            .UseNpgsql(commonDataSource, builder =>
            {
                builder.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
            }).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTrackingWithIdentityResolution),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        // The dispatcher pool defaults to a minimum of 1 and a maximum of 3, smaller than the 1 to
        // 5 of the common and files pools.
        var dispatcherDataSource = DataSourceBuilder.BuildContextDataSource(
            int.TryParse(Environment.GetEnvironmentVariable("JOBDISPATCHERDBCONTEXT_MIN_POOL_SIZE"), out var dispatcherMinPool)
                ? dispatcherMinPool
                : 1,
            int.TryParse(Environment.GetEnvironmentVariable("JOBDISPATCHERDBCONTEXT_MAX_POOL_SIZE"), out var dispatcherMaxPool)
                ? dispatcherMaxPool
                : 3);

        services.AddDbContext<JobDispatcherDbContext>(options => options.LogExecutionStrategyRetryException()
            .UseNpgsql(dispatcherDataSource, builder =>
            {
                builder.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
            }).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTrackingWithIdentityResolution),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        services.AddDbContext<FilesDbContext>(options => options.LogExecutionStrategyRetryException()
            .UseNpgsql(filesDataSource, builder =>
            {
                builder.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
            }).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTrackingWithIdentityResolution),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        // Reuses commonDataSource, so its connections count against the COMMONDBCONTEXT pool
        // limits together with CommonDbContext.
        services.AddDbContext<CrossTenantCommonDbContext>(options => options.LogExecutionStrategyRetryException()
            .UseNpgsql(commonDataSource, builder =>
            {
                builder.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
            }).UseQueryTrackingBehavior(QueryTrackingBehavior.NoTrackingWithIdentityResolution),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);
            
        services.AddScoped<IFileRepository, FileRepository>();
        services.AddScoped<IFileVersionRepository, FileVersionRepository>();
        services.AddScoped<ISettingsRepository, SettingsRepository>();
        services.AddScoped<IRetentionConfigRepository, RetentionConfigRepository>();
        services.AddScoped<IOcmInformationRepository, OcmInformationRepository>();
        services.AddScoped<IDailyScanStatsRepository, DailyScanStatsRepository>();
        services.AddScoped<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
        services.AddScoped<IDateRangeProjectionHelper<RemediationsStatisticsProjection>, RemediationStatsProjectionHelper>();
        services.AddScoped<IObjectIdentityRepository, ObjectIdentityRepository>();
        services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
        services.AddScoped<ICachedProvider<FileDto>, FileCachedProvider>();
        services.AddScoped<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
        services.AddScoped<IEventsRepository, EventsRepository>();
        services.AddScoped<IReEncryptionSagaRepository, ReEncryptionSagaRepository>();
        services.AddScoped<ITenantRepository, TenantRepository>();
        services.AddScoped<IScheduledJobRepository, ScheduledJobRepository>();
        
        // dispatcher
        services.AddTransient<IWriteThroughCachedProvider<ScanDto>, ScanCachedProvider>();
        services.AddTransient<IStartDiscoveryEventPublisher, StartDiscoveryEventPublisher>();
        services.AddTransient<IHealthChecker, HealthChecker>();
        
        services.AddTransient<ICm10UnEnrollmentPipeline, Cm10UnEnrollmentPipeline>();
        services.AddTransient<ICm8UnEnrollmentPipeline, Cm8UnEnrollmentPipeline>();
        services.AddTransient<IUnEnrollmentPipeline, UnEnrollmentPipeline>();
    }
    
    private static void ConfigureAudit(IServiceCollection services)
    {
        services.AddScoped<IScanScheduleLogService, ScanScheduleLogService>();
    }
    
    private static void ConfigureEventBus(IServiceCollection services)
    {
        // The container does not dispose instances it was handed, which is why Shutdown disposes
        // the factory itself after stopping the host.
        services.AddSingleton<IEventBusFactory>(_eventBusFactory);
        
        services.AddSingleton<IEventBusService, EventBusService>();
    }
    
    private static void ConfigureScanScheduler(IServiceCollection services, IScheduler defaultQuartzScheduler)
    {
        services.AddTransient<IScheduleBuilder, ScheduleBuilder>();
        
        services.AddTransient<ITriggerBuilder, TriggerBuilder>();

        // The factory keeps the provider that resolves it, so the job instances it creates come
        // from that provider.
        services.AddTransient<IJobFactory>(provider => new JobFactory(provider));

        services.AddTransient<ScheduledScansJob>();

        // Each resolve builds a new ScanScheduler around the single Quartz scheduler from Main. A
        // missing dependency throws ArgumentNullException naming provider, not the absent service.
        services.AddTransient<IScanScheduler>(provider => new ScanScheduler(
            provider.GetService<IEventBusService>() ?? throw new ArgumentNullException(nameof(provider)), 
            defaultQuartzScheduler, 
            provider.GetService<IJobFactory>() ?? throw new ArgumentNullException(nameof(provider)),
            provider.GetService<IScheduleBuilder>() ?? throw new ArgumentNullException(nameof(provider)),
            provider.GetService<ITriggerBuilder>() ?? throw new ArgumentNullException(nameof(provider)),
            provider.GetService<IMediator>() ?? throw new ArgumentNullException(nameof(provider))));
        
        services.AddTransient<IVPackConfigService, VPackConfigService>();
    }
    
    private static void ConfigureManagers(IServiceCollection services)
    {
        // Scoped, as the repositories it uses: each job and each handled event builds statistics on its own context.
        services.AddScoped<IScanStatsManager, ScanStatsManager>();
    }
    
    private static void ConfigureScanStatsGenerator(IServiceCollection services)
    {
        services.AddScoped<IStatisticsGenerator, StatisticsGenerator>();
    }
    
    private static void ConfigureSemaphore(IServiceCollection services)
    {
        services.AddTransient<ISemaphoreService, SemaphoreService>();
    }
    
    private static async Task Shutdown()
    {
        if(_isShuttingDown)
        {
            return;
        }

        _isShuttingDown = true;

        Log.Information("Initiated shut down...");
        // Cancelling first ends RunAsync and any token-bound startup work; the host then gets at
        // most 10 seconds to stop its hosted services before it is disposed.
        await Cts.CancelAsync();
        Cts.Dispose();
        if (_host != null)
        {
            await _host.StopAsync(TimeSpan.FromSeconds(10));
            _host.Dispose();
        }
        _eventBusFactory?.Dispose();
        Log.Information("Shut down completed.");
        // Flushed after the last log line so that the buffered Serilog sinks write out before the
        // process exits.
        await Log.CloseAndFlushAsync();
        // Exits with the current ExitCode, which stays 0 unless Main's fatal handler has set it to
        // 1.
        Environment.Exit(Environment.ExitCode);
    }
}
