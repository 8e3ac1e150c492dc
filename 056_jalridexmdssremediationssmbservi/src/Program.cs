/*
 * Runs the SMB remediations worker as a console-hosted process. It reads JSON configuration and
 * sets up Serilog, creates the event bus before the host exists, then builds a host whose
 * container wires the SMB object operations, the sanitizer pipeline and the download clients
 * around that event bus. The process blocks in RunAsync until the console lifetime stops it. Any
 * startup or run failure is logged as fatal and the exit code is set to 1.
 */
using System.Reflection;
using jalridex.mdcs.smb.client;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.oracle;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdss.remediations.smb.service;

static class Program
{
    public static async Task Main()
    {
        // appsettings.json is required. The environment-specific file is optional, so when
        // ASPNETCORE_ENVIRONMENT is unset the resulting "appsettings..json" is simply skipped.
        // Both files are reloaded when they change.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", false, true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
            .Build();
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        try
        {
            var eventBusFactory = new EventBusFactory();
            // The event bus is created before the host, so a failure to connect ends up in the
            // catch below rather than inside a running host.
            await eventBusFactory.CreateEventBus(new EventBusConfig(EventBusService.RabbitSmbRemediationsPrefetchCount));
            // The already-created factory is handed to the container, so every service uses the
            // same event bus instance.
            await new HostBuilder()
                .ConfigureServices(services => ConfigureServices(services, eventBusFactory))
                .UseConsoleLifetime()
                .Build()
                .RunAsync();
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Unable to start SMB Remediations service");
            // A nonzero exit code lets the process supervisor tell a failed start from a normal
            // stop.
            Environment.ExitCode = 1;
        }
        finally
        {
            // Flushing in finally keeps the fatal log entry from being lost when the process
            // exits.
            await Log.CloseAndFlushAsync();
        }
    }

    internal static void ConfigureServices(IServiceCollection services, IEventBusFactory eventBusFactory)
    {
        services.AddHostedService<RemediationsHostedService>();
        // Handlers are registered from this assembly and from the assembly that defines
        // IObjectOperationsService, so commands such as the upload request resolve across both.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblies(Assembly.GetExecutingAssembly(), typeof(IObjectOperationsService).Assembly));
        // An open generic registration, so each IRemediationRetryPolicy<T> closes over
        // RemediationRetryPolicy<T> for the same T.
        services.AddTransient(typeof(IRemediationRetryPolicy<>), typeof(RemediationRetryPolicy<>));
        services.AddSingleton(eventBusFactory);
        // The event bus service, the cancellation handler and the gRPC channel pool are
        // singletons; the other services here are transient and created new for each resolution.
        services.AddSingleton<IEventBusService, EventBusService>();
        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
        services.AddTransient<IRemediationActionsService, RemediationActionsService>();
        services.AddTransient<ITriggeredActionsService, TriggeredActionsService>();
        services.AddTransient<IPreProcessRemediationActionsService, PreProcessRemediationActionsService>();
        services.AddTransient<IPostProcessRemediationActionsService, PostProcessRemediationActionsService>();
        services.AddTransient<ISanitizer, Sanitizer>();
        services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
        services.AddTransient<IDeepCdrObjectHandlingFactory, DeepCdrObjectHandlingFactory>();
        services.AddTransient<IObjectInformationBuilder, ObjectInformationBuilder>();
        // This choice binds every generic object operation in the worker to SMB shares.
        services.AddTransient<IObjectOperationsService, SmbObjectOperationsService>();
        services.AddTransient<ISmbClientFactory, SmbClientFactory>();
        services.AddTransient<ISmbApiRetryPolicyFactory, SmbApiRetryPolicyFactory>();
        services.AddTransient<jalridex.mdcs.amazon.IAmazonClientFactory, jalridex.mdcs.amazon.AmazonClientFactory>();
        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
        services.AddTransient<IFileApi, FileApi>();
        services.AddTransient<IStreamHelper, StreamHelper>();
        services.AddHttpClient();
        services.AddSingleton<IGrpcChannelPool, GrpcChannelPool>();
        services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
        services.AddTransient<IFtpServiceFactory, FtpServiceFactory>();
        services.AddTransient<IOracleServiceClientFactory, OracleServiceClientFactory>();
        services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
    }
}
