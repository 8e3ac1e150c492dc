using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using jalridex.mdss.caching;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Reflection;
using jalridex.mdss.eventbus;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// The main program.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Shared by event bus creation and the host run; Shutdown cancels and then disposes it, so it
    /// cannot be used afterwards.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new ();
    private const string RabbitLoggingPrefetchCount = "RABBITMQ_LOGGING_PREFETCH_COUNT";
    private const int PostgreSqlMaxRetryCount = 5;
    private static IHost? _host;
    internal static EventBusFactory? _eventBusFactory;
    /// <summary>
    /// Set by the first Shutdown call so that later calls from the other exit paths return at once.
    /// </summary>
    private static bool _isShuttingDown;

    /// <summary>
    /// The main method.
    /// </summary>
    /// <param name="args">The arguments.</param>
    public static async Task Main(string[] args)
    {
        try
        {
            Log.Logger = new LoggerConfiguration().CreateDefaultBootstrapLogger();

            // The bus must exist before the host is built, because ConfigureEventBus registers
            // this same instance and its null-forgiving use depends on this order.
            _eventBusFactory = new EventBusFactory();
            var eventBusConfig = new EventBusConfig(RabbitLoggingPrefetchCount);
            await _eventBusFactory.CreateEventBus(eventBusConfig, Cts.Token);
            await _eventBusFactory.GetEventBusInstance().InitializeSubscriberQueues(LoggingFanoutQueues.GetSubscriberOptions(), Cts.Token);

            _host = Host.CreateDefaultBuilder(args)
                .ConfigureServices((ctx, services) =>
                    {
                        services.ConfigureCache(ctx.HostingEnvironment);
                        services.AddHostedService<LoggingHostedService>();

                        services.AddMdssTelemetry();

                        ConfigureServices(services);
                        ConfigureEventBus(services);
                        ConfigureUtils(services);
                        ConfigureProviders(services);
                    })
                .ConfigureSerilog(Extensions.GetServiceName(Assembly.GetExecutingAssembly()))
                .UseConsoleLifetime()
                .Build();

            // Ctrl+C, process exit and a startup failure all lead to Shutdown.
            Console.CancelKeyPress += async (_, _) => { await Shutdown(); };
            AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown(); };

            // Creates the external_loggers table and the monthly partitioned logs table on a new database.
            using (var scope = _host.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<LoggingDbContext>().Database.EnsureSchemaAsync(Cts.Token);

            await _host.RunAsync(Cts.Token);
        }
        catch (Exception e)
        {
            // Failures from building the host or from RunAsync also land here.
            Log.Fatal(e, "Unable to start Logging Service");
            Environment.ExitCode = 1;
            await Shutdown();
        }
    }

    /// <summary>
    /// Configures the logging services for the application, including database context and logging-related services.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    internal static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<ILoggingService, LoggingService>();
        services.AddSingleton<ILoggingTelemetryService, LoggingTelemetryService>();
        services.AddScoped<ILoggerService, SerilogLoggerService>();
        services.AddScoped<ILogPartitionCleanupService, LogPartitionCleanupService>();
        services.AddTransient<ILogsManagerService, LogsManagerService>();
        services.AddScoped<IExternalLoggerManagerService, ExternalLoggerManagerService>();
        services.AddTransient<ISerilogLoggerBuilder, SerilogLoggerBuilder>();
    }

    /// <summary>
    /// Configures the event bus and its associated services in the dependency injection container.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    internal static void ConfigureEventBus(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory>(_eventBusFactory!);
        services.AddSingleton<IEventBusService, EventBusService>();
        services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();
    }

    /// <summary>
    /// Configures the providers for the application, including tenant provider and logs DB context.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    internal static void ConfigureProviders(IServiceCollection services)
    {
        services.AddScoped<ITenantProvider, TenantProvider>();

        // DataSource for LoggingDbContext (EF Core)
        var dataSourceLogs = DataSourceBuilder.BuildContextDataSource(
            int.TryParse(Environment.GetEnvironmentVariable("LOGSDBCONTEXT_MIN_POOL_SIZE"), out var minPoolSize) ? minPoolSize : 1,
            int.TryParse(Environment.GetEnvironmentVariable("LOGSDBCONTEXT_MAX_POOL_SIZE"), out var maxPoolSize) ? maxPoolSize : 5);

        services.AddDbContext<LoggingDbContext>(options =>
            options.LogExecutionStrategyRetryException()
                .UseNpgsql(dataSourceLogs, b =>
                {
                    // Transient PostgreSQL failures are retried up to PostgreSqlMaxRetryCount (5)
                    // times.
                    b.EnableRetryOnFailure(PostgreSqlMaxRetryCount);
                })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking),
            ServiceLifetime.Scoped);

        services.AddScoped<ISerilogLogRepository, SerilogLogRepository>();
        services.AddScoped<IExternalLoggerRepository, ExternalLoggerRepository>();
    }

    /// <summary>
    /// Configures utility services for the application, including external logger connection tester factory.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    internal static void ConfigureUtils(IServiceCollection services)
    {
        services.AddTransient<IExternalLoggerConnectionTesterFactory, ExternalLoggerConnectionTesterFactory>();
    }

    private static async Task Shutdown()
    {
        if (_isShuttingDown)
        {
            return;
        }

        _isShuttingDown = true;
        Log.Information("Initiated shut down...");

        await Cts.CancelAsync();
        Cts.Dispose();

        if (_host != null)
        {
            // Hosted services get up to ten seconds to stop before the host is disposed.
            await _host.StopAsync(TimeSpan.FromSeconds(10));
            _host.Dispose();
        }

        // This runs after the host stops, so services stop before the bus goes away; the container
        // does not dispose an instance it was handed.
        _eventBusFactory?.Dispose();
        SerilogLoggerCache.ClearAll();

        Log.Information("Shut down completed.");
        // Flushing must come before Environment.Exit, which ends the process; the exit code is
        // non-zero after a failed start.
        await Log.CloseAndFlushAsync();
        Environment.Exit(Environment.ExitCode);
    }
}
