/*
 * Starts the storages service: it sets a bootstrap logger, then creates the event bus and its
 * subscriber queues before the host exists. It then builds a generic host with the domain
 * services, MediatR, caching, telemetry and three PostgreSQL contexts. Once built, it ensures the
 * database schemas inside a scope and runs the host on a shared cancellation token. Ctrl+C,
 * process exit and any startup exception each call Shutdown, which uses the static fields shared
 * with Main to stop the host and release the event bus exactly once.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MediatR;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.storages.service;

internal static class Program
{
    /// <summary>
    /// Single token shared by event bus setup, schema creation and RunAsync; Shutdown cancels it,
    /// which ends RunAsync and any pending startup await.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new();
    private static IHost? _host;
    private static EventBusFactory? _eventBusFactory;
    /// <summary>
    /// Lets Shutdown run its steps once even though Ctrl+C, process exit and the failure path can
    /// each call it.
    /// </summary>
    private static bool _isShuttingDown;
    private const string RabbitStoragesPrefetchCount = "RABBITMQ_STORAGES_PREFETCH_COUNT";
    /// <summary>
    /// Applied to all three contexts through EnableRetryOnFailure, so a transient PostgreSQL error
    /// is retried up to five times before the operation fails.
    /// </summary>
    private const int PostgreSqlMaxRetryCount = 5;

    public static async Task Main(string[] args)
    {
        try
        {
            Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());
            _eventBusFactory = new EventBusFactory();
            var eventBusConfig = new EventBusConfig(RabbitStoragesPrefetchCount);
            await _eventBusFactory.CreateEventBus(eventBusConfig, Cts.Token);
            
            await _eventBusFactory.GetEventBusInstance().InitializeSubscriberQueues(StoragesCentralFanoutQueues.GetSubscriberOptions(), Cts.Token);

            _host = Host.CreateDefaultBuilder(args)
                .ConfigureServices((ctx, services) =>
                {
                    services.AddSingleton<IStoragesService, StoragesService>();
                    services.AddSingleton<IStorageTelemetryService, StorageTelemetryService>();
                    services.AddSingleton<IGroupsService, GroupsService>();
                    services.AddSingleton<IAccountsService, AccountsService>();
                    services.AddSingleton<IAutodiscoveryService, AutodiscoveryService>();
                    services.AddSingleton<IEncryptionService, EncryptionService>();
                    // An instance registered this way is not disposed by the container, so
                    // Shutdown disposes it explicitly.
                    services.AddSingleton<IEventBusFactory>(_eventBusFactory);
                    services.AddSingleton<IEventBusService, EventBusService>();
                    services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
                    services.AddSingleton<IGetTelemetryEventBusService, EventBusService>();
                    services.AddScoped<IStorageLogService, StorageLogService>();
                    services.AddScoped<IGroupLogService, GroupLogService>();
                    services.AddScoped<IAccountLogService, AccountLogService>();
                    services.ConfigureCache(ctx.HostingEnvironment);
                    services.AddMediatR(cfg =>
                    {
                        cfg.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
                        // Wraps every MediatR request handled from this assembly in the logging
                        // behavior, resolved fresh per request.
                        cfg.AddOpenBehavior(typeof(RequestLoggingPipelineBehavior<,>), ServiceLifetime.Transient);
                    });
                    services.AddHostedService<StorageServiceHostedService>();
                    services.AddMdssTelemetry();

                    ConfigureDb(services);
                })
                .ConfigureSerilog(Assembly.GetExecutingAssembly().GetServiceName())
                .UseConsoleLifetime()
                .Build();

            // Both events may fire for one Ctrl+C; the _isShuttingDown flag makes the later call
            // return at once.
            Console.CancelKeyPress += async (_, _) => { await Shutdown(); };
            AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown(); };

            // Creates the accounts, groups and storages tables and the common tables on a new database.
            using (var scope = _host.Services.CreateScope())
            {
                // The contexts are scoped, so they are resolved from a scope that is disposed once
                // the schemas exist; this runs before RunAsync so hosted services start against
                // existing tables.
                await scope.ServiceProvider.GetRequiredService<StoragesDbContext>().Database.EnsureSchemaAsync(Cts.Token);
                await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync(Cts.Token);
            }

            await _host.RunAsync(Cts.Token);
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unable to start Storages service");
            // Carried into Environment.Exit at the end of Shutdown.
            Environment.ExitCode = 1;
            await Shutdown();
        }
    }

    private static void ConfigureDb(IServiceCollection services)
    {
        services.AddScoped<ITenantProvider, TenantProvider>();
        
        // A missing or non-numeric variable falls back to the default, e.g. "abc" gives a minimum
        // of 1; the common pool defaults to 1–5 and the storages pool to 1–3.
        var minCommonPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out var minCommonPool) ? minCommonPool : 1;
        var maxCommonPoolSize = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out var maxCommonPool) ? maxCommonPool : 5;
        var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(minCommonPoolSize, maxCommonPoolSize);
        
        var minStoragePoolSize = int.TryParse(Environment.GetEnvironmentVariable("STORAGESDBCONTEXT_MIN_POOL_SIZE"), out var minStoragePool) ? minStoragePool : 1;
        var maxStoragePoolSize = int.TryParse(Environment.GetEnvironmentVariable("STORAGESDBCONTEXT_MAX_POOL_SIZE"), out var maxStoragePool) ? maxStoragePool : 3;
        var dataSourceStorages = DataSourceBuilder.BuildContextDataSource(minStoragePoolSize, maxStoragePoolSize);
        
        // NoTracking is the default for every query, so entities read here are not change-tracked
        // and must be attached or updated explicitly before saving.
        services.AddDbContext<StoragesDbContext>(options => options
                .LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceStorages, a => { a.EnableRetryOnFailure(PostgreSqlMaxRetryCount); })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);
        services.AddDbContext<CommonDbContext>(options => options
            .LogExecutionStrategyRetryException()
            .UseNpgsql(dataSourceCommon, a => { a.EnableRetryOnFailure(PostgreSqlMaxRetryCount); })
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);
        services.AddDbContext<CrossTenantCommonDbContext>(options => options
            .LogExecutionStrategyRetryException()
            .UseNpgsql(dataSourceCommon, a => { a.EnableRetryOnFailure(PostgreSqlMaxRetryCount); })
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        services.AddScoped<IStorageRepository, StorageRepository>();
        services.AddScoped<IGroupRepository, GroupRepository>();
        services.AddScoped<IAccountRepository, AccountRepository>();
        services.AddScoped<IEventsRepository, EventsRepository>();
        services.AddScoped<ISettingsRepository, SettingsRepository>();
        services.AddScoped<ITenantRepository, TenantRepository>();
        
        services.AddScoped<ICachedProviderFactory, CachedProviderFactory>();
        services.AddManagedAesFactoryWithStoredKey();
        services.AddScoped<ICachedProvider<NewStorage>, StorageCachedProvider>();
        services.AddScoped<ICachedProvider<AccountDto>, AccountCachedProvider>();
    }

    private static async Task Shutdown()
    {
        if (_isShuttingDown)
        {
            return;
        }

        _isShuttingDown = true;
        Log.Information("Initiated shut down...");
        // Cancelling first makes RunAsync and any startup await return before the host is stopped.
        await Cts.CancelAsync();
        Cts.Dispose();

        if (_host != null)
        {
            // Hosted services get at most ten seconds to stop before the host is disposed.
            await _host.StopAsync(TimeSpan.FromSeconds(10));
            _host.Dispose();
        }

        _eventBusFactory?.Dispose();

        Log.Information("Shut down completed.");
        await Log.CloseAndFlushAsync();
        // Exits with code 1 after a startup failure; otherwise with whatever ExitCode currently
        // holds.
        Environment.Exit(Environment.ExitCode);
    }
}
