/*
 * Builds the logging program's event bus and service container once for each test class that uses
 * it, then starts the program. The bus is created and its subscriber queues initialised first.
 * Next, the program's own Configure methods register services, and the recording telemetry manager
 * is registered after them. Finally the database schema is ensured before
 * ILoggingService.OnStarted runs, and tests reach the program through Bus and Services.
 */
using Xunit;
using Serilog;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using TelemetryConfig = jalridex.optel.TelemetryConfig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.Internal;

namespace jalridex.mdcs.logging.service.Tests;

/// <summary>
/// The program's own registrations and subscriptions against the local servers (source .ci/env.sh),
/// with telemetry reconfigurations recorded instead of applied. The bus is never disposed: closing
/// its connection ends the process by design.
/// </summary>
public sealed class ProgramFixture : IAsyncLifetime
{
    /// <summary>
    /// Null until InitializeAsync assigns it; xUnit calls that before any test in the class runs.
    /// </summary>
    public ServiceProvider Services { get; private set; } = null!;
    public EventBus Bus { get; private set; } = null!;
    public RecordingTelemetryManager Telemetry { get; } = new();

    public async Task InitializeAsync()
    {
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Console().CreateLogger();
        // The program reads this static factory, so it is set before the bus is created and before
        // the Configure methods run.
        Program._eventBusFactory = new EventBusFactory();
        // The config names the environment variable that holds the prefetch count.
        Bus = await Program._eventBusFactory.CreateEventBus(new EventBusConfig("RABBITMQ_LOGGING_PREFETCH_COUNT"));
        await Bus.InitializeSubscriberQueues(LoggingFanoutQueues.GetSubscriberOptions());

        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureCache(new HostingEnvironment { EnvironmentName = "Production" });
        services.AddMdssTelemetry();
        Program.ConfigureServices(services);
        Program.ConfigureEventBus(services);
        Program.ConfigureUtils(services);
        Program.ConfigureProviders(services);
        // Registered after Program's own registrations; the container resolves the last
        // registration of a single service, so this recorder replaces the real manager.
        services.AddSingleton<IMdssTelemetryManager>(Telemetry);
        Services = services.BuildServiceProvider();

        using (var scope = Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<LoggingDbContext>().Database.EnsureSchemaAsync();
        await Services.GetRequiredService<ILoggingService>().OnStarted();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    public sealed class RecordingTelemetryManager : IMdssTelemetryManager
    {
        /// <summary>
        /// Completed by the first Reconfigure call; the telemetry test awaits its Task.
        /// </summary>
        public TaskCompletionSource<TelemetryConfig> Applied { get; } = new();

        /// <summary>
        /// TrySetResult keeps only the first config; later calls return false and change nothing.
        /// </summary>
        public void Reconfigure(TelemetryConfig telemetryConfig) => Applied.TrySetResult(telemetryConfig);

        public void Dispose()
        {
        }
    }
}
