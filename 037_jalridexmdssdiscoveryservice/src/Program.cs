/*
 * Starts the discovery service and owns its shutdown. Main builds a bootstrap logger and creates
 * the event bus and its queues before the host exists. It then builds the DI container, ensures
 * both database schemas and runs the host until the shared token is cancelled. Registration order
 * matters only for the event bus factory, which ConfigureEventBus takes from static state that
 * Main must set first. Ctrl+C, process exit and any exception in Main all go through Shutdown.
 * Shutdown cancels the token, stops and disposes the host, disposes the bus factory, flushes the
 * log and exits the process.
 */
using System.Reflection;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Npgsql;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal static class Program
{
    /// <summary>
    /// This is the name of a setting, handed to EventBusConfig; its value is not read in this file.
    /// </summary>
    private const string RabbitDiscoveryPrefetchCount = "RABBITMQ_DISCOVERY_PREFETCH_COUNT";

    /// <summary>
    /// Passed to EnableRetryOnFailure for all three database contexts.
    /// </summary>
    private const int PostgreSqlMaxRetryCount = 5;

    /// <summary>
    /// One token source is shared by bus creation, queue setup, schema setup and the host run.
    /// Shutdown cancels it and then disposes it, so it cannot be used again afterwards.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new();
    private static IHost? _host;
    private static EventBusFactory? _eventBusFactory;
    /// <summary>
    /// Set by the first call to Shutdown so that later calls from other triggers return at once.
    /// </summary>
    private static bool _isShuttingDown;

    public static async Task Main(string[] args)
    {
        try
        {
            // The bootstrap logger lets failures before the host is built still reach the catch
            // block's Log.Fatal.
            Log.Logger = new LoggerConfiguration()
                .CreateDefaultBootstrapLogger();

            _eventBusFactory = new EventBusFactory();

#pragma warning disable CA2000
            var eventBus = new EventBusConfig(RabbitDiscoveryPrefetchCount);
#pragma warning restore CA2000
            // The bus and its queues are set up before the host is built, so they exist before any
            // hosted service starts in RunAsync.
            await _eventBusFactory.CreateEventBus(eventBus, Cts.Token);

            var eventBusService = _eventBusFactory.GetEventBusInstance();
            await eventBusService.InitializeQueues(DiscoveryCentralFanoutQueues.GetSubscriberOptions(),
                DiscoveryEvents.ObjectReadyForScanPublisherOptions, Cts.Token);

            _host = Host.CreateDefaultBuilder(args)
                .ConfigureServices((ctx, services) =>
                {
                    services.ConfigureCache(ctx.HostingEnvironment);
                    ConfigureEventBus(services);
                    ConfigureDbProviders(services);
                    ConfigureAudit(services);
                    ConfigureLogging(services);
                    ConfigureUtils(services);
                    ConfigureDiscoveryFactories(services);
                    ConfigureServices(services);
                    ConfigureHelpers(services);
                    ConfigureMediatR(services);
                    // DiscoveryService and the telemetry service are singletons, so they must not
                    // hold scoped dependencies directly.
                    services.AddSingleton<IDiscoveryService, DiscoveryService>();
                    services.AddSingleton<IDiscoveryTelemetryService, DiscoveryTelemetryService>();
                    services.AddHostedService<DiscoveryServiceHostedService>();
                    services.AddMdssTelemetry();
                })
                .UseConsoleLifetime()
                .ConfigureSerilog(Assembly.GetExecutingAssembly().GetServiceName())
                .Build();

            // AddDbContext registers contexts as scoped, so they are resolved from a scope that is
            // disposed once both schemas are ensured, before the host runs.
            using (var scope = _host.Services.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                await scope.ServiceProvider.GetRequiredService<FilesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
            }

            // These handlers are attached only after a successful build, so a startup failure
            // reaches Shutdown through the catch block instead.
            Console.CancelKeyPress += async (_, e) => { await Shutdown(); };
            AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown(); };

            // Cancelling Cts, as Shutdown does, ends RunAsync.
            await _host.RunAsync(Cts.Token);
        }
        catch (Exception ex)
        {
            // Any failure during startup or while running is logged as fatal and then routed
            // through the same shutdown path, which ends the process with a non-zero exit code.
            Log.Fatal(ex, "Unable to start Discovery service");
            // Shutdown passes Environment.ExitCode to Environment.Exit, so this assignment must
            // come before the call.
            Environment.ExitCode = 1;
            await Shutdown();
        }
    }

    private static void ConfigureMediatR(IServiceCollection services)
    {
        services.AddMediatR(cfg =>
        {
            // MediatR handlers are discovered only in this assembly.
            cfg.RegisterServicesFromAssemblies(Assembly.GetExecutingAssembly());

            // As an open generic behavior, the logging pipeline wraps every request and response
            // type pair, with a new instance each time.
            cfg.AddOpenBehavior( typeof(RequestLoggingPipelineBehavior<,>), ServiceLifetime.Transient );
        });
    }

    private static void ConfigureDiscoveryFactories(IServiceCollection services)
    {
        services.AddTransient<IObjectDiscoveryFinishedHandlerFactory, ObjectDiscoveryFinishedHandlerFactory>();
        services.AddTransient<IObjectDiscoveryFailedHandlerFactory, ObjectDiscoveryFailedHandlerFactory>();
    }

    private static void ConfigureUtils(IServiceCollection services)
    {
        services.AddTransient<IFileApi, FileApi>();
        services.AddManagedAesFactoryWithStoredKey();
    }

    private static void ConfigureLogging(IServiceCollection services)
    {
        services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
    }

    private static void ConfigureAudit(IServiceCollection services)
    {
        services.AddTransient<IProcessLogService, ProcessLogService>();
        services.AddTransient<IOnDemandScanLogService, OnDemandScanLogService>();
    }

    private static void ConfigureDbProviders(IServiceCollection services)
    {
        // The tenant provider is scoped, so each DI scope resolves its own tenant.
        services.AddScoped<ITenantProvider, TenantProvider>();

        // Each pool size falls back to a default when its variable is missing or is not an
        // integer. For example, an unset min gives 1 and "abc" for max gives 5, while "10" gives
        // 10.
        var commonMinParsed = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var commonDbContextMinPoolSize);
        var commonMaxParsed = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var commonDbContextMaxPoolSize);
        // This data source is shared by CommonDbContext and CrossTenantCommonDbContext, so both
        // draw connections from one pool.
        var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(commonMinParsed ? commonDbContextMinPoolSize : 1, commonMaxParsed ? commonDbContextMaxPoolSize : 5);

        var filesMinParsed = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MIN_POOL_SIZE"), out var filesDbContextMinPoolSize);
        var filesMaxParsed = int.TryParse(Environment.GetEnvironmentVariable("FILESDBCONTEXT_MAX_POOL_SIZE"), out var filesDbContextMaxPoolSize);
        var dataSourceFiles= DataSourceBuilder.BuildContextDataSource(filesMinParsed ? filesDbContextMinPoolSize : 1, filesMaxParsed ? filesDbContextMaxPoolSize : 5);

        services.AddDbContext<CommonDbContext>(options =>
        {
            // With NoTracking, loaded entities are not change-tracked, so an update must attach or
            // mark them explicitly before saving.
            options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceCommon, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        });

        services.AddDbContext<FilesDbContext>(options =>
        {
            options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceFiles, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        });

        // Reuses dataSourceCommon, so cross-tenant queries compete with CommonDbContext for the
        // same connections.
        services.AddDbContext<CrossTenantCommonDbContext>(options =>
        {
            options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceCommon, a => a.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        });

        services.AddScoped<IFileRepository, FileRepository>();
        services.AddScoped<IProjectionHelper<DailyScanStatsProjection>, DailyScanStatsProjectionHelper>();
        services.AddScoped<IDateRangeProjectionHelper<RemediationsStatisticsProjection>,
            RemediationStatsProjectionHelper>();
        services.AddScoped<IFileVersionRepository, FileVersionRepository>();
        services.AddScoped<IObjectIdentityRepository, ObjectIdentityRepository>();
        services.AddScoped<IObjectRemediationActionRepository, ObjectRemediationActionRepository>();
        services.AddScoped<IObjectIdentityActionRepository, ObjectIdentityActionRepository>();
        // The file provider is scoped, unlike the read-only cached providers below, which are
        // transient.
        services.AddScoped<IWriteThroughCachedProvider<FileDto>, FileCachedProvider>();
        services.AddTransient<IReadCachedProvider<ScanDto>, ScanCachedProvider>();
        services.AddTransient<IReadCachedProvider<WorkflowDto>, WorkflowCachedProvider>();
        services.AddTransient<IScanWorkflowSnapshotCachedProvider, ScanWorkflowSnapshotCachedProvider>();
        services.AddTransient<IReadCachedProvider<NewStorage>, StorageCachedProvider>();
        services.AddTransient<IReadCachedProvider<AccountDto>, AccountDtoCachedProvider>();
        services.AddScoped<ISettingsRepository, SettingsRepository>();
        services.AddScoped<ICoreScanResultRepository, CoreScanResultRepository>();
    }

    private static void ConfigureEventBus(IServiceCollection services)
    {
        // Relies on Main having created the factory before the host is built. The container does
        // not dispose an instance it was given, which is why Shutdown disposes the factory itself.
        services.AddSingleton<IEventBusFactory>(_eventBusFactory!);
        services.AddSingleton<IEventBusService, EventBusService>();
        // Two AddSingleton calls with the same implementation create two separate EventBusService
        // instances, one per interface.
        services.AddSingleton<IGetTelemetryEventBusService, EventBusService>();
        // Scoped, so transient consumers such as the event publisher get the tenant of the scope
        // they are resolved in.
        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddTransient<IObjectIdentityService, ObjectIdentityService>();
        services.AddTransient<IObjectEntryService, ObjectEntryService>();
        services.AddTransient<IFileProcessedValidationService, FileProcessedValidationService>();
        // The publisher and data provider are transient, so each resolution gets fresh instances
        // of their transient cached providers.
        services.AddTransient<IDiscoveredObjectEventPublisher, DiscoveredObjectEventPublisher>();

        services.AddTransient<IDiscoveryDataProvider, DiscoveryDataProvider>();
        services.AddTransient<IEventHandler<OnDemandDiscoveryEvent>, OnDemandObjectDiscoveryHandler>();
        services.AddTransient<IEventHandler<OnDemandFilteredDiscoveryEvent>, OnDemandFilteredDiscoveryHandler>();
        services.AddTransient<IEventHandler<WebHookDiscoveryObjectEvent>, WebHookDiscoveryObjectHandler>();
    }

    private static void ConfigureHelpers(IServiceCollection services)
    {
        services.AddTransient<IStorageDiscoveryAlgorithm, StorageDiscoveryAlgorithm>();
    }

    private static async Task Shutdown()
    {
        // Several triggers can fire during one exit, for example Ctrl+C followed by process exit,
        // so only the first call proceeds.
        if (_isShuttingDown)
            return;

        _isShuttingDown = true;

        Log.Information("Initiated shut down...");

        // The token is cancelled before the host is stopped, so any work observing Cts ends
        // without waiting for the 10-second stop timeout.
        await Cts.CancelAsync();
        Cts.Dispose();
    
        if (_host is not null)
        {
            await _host.StopAsync(TimeSpan.FromSeconds(10));
            _host.Dispose();
        }
        
        // The factory is disposed after the host has stopped, so hosted services stop before the
        // bus they use is released.
        _eventBusFactory?.Dispose();

        Log.Information("Shut down completed.");
        // The log is flushed before Environment.Exit, because Exit ends the process without
        // running any later code.
        await Log.CloseAndFlushAsync();
        // The exit code is 0 unless Main's catch block set it to 1.
        Environment.Exit(Environment.ExitCode);
    }
}
