/*
 * Entry point of the post-actions service. It registers data providers, two event buses, audit
 * logging, storage-client factories, retry policies and post-action handlers in a generic host,
 * then runs PostActionsServiceHostedService until the host stops. The host and a cancellation
 * source are static, so Shutdown, triggered by Ctrl+C or process exit, can cancel the run, stop
 * the host and dispose it. Most registrations are singletons shared by every consumer. The Box
 * factories and the blob upload requests factory are transient and are built fresh on each
 * resolution.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.post.actions.service;

internal static class Program
{
    /// <summary>
    /// Null until Build returns; Shutdown checks for null, so a signal arriving during startup
    /// skips stopping the host.
    /// </summary>
    private static IHost? _host;
    /// <summary>
    /// This token is passed to RunAsync, so cancelling it in Shutdown makes the running host begin
    /// stopping.
    /// </summary>
    private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

    public static async Task Main()
    {
        _host = new HostBuilder()
            .ConfigureServices((_, services) =>
            {
                // The order of these calls does not affect resolution, because instances are
                // created only when requested after Build. Each interface is registered once, so
                // no registration here overrides another.
                ConfigureEventBusServices(services);
                ConfigureProviders(services);
                ConfigureAuditServices(services);
                ConfigureStorageFactories(services);
                ConfigureUtilityServices(services);
                ConfigurePostActionServices(services);
                ConfigureUtils(services);
                // The only hosted service registered; RunAsync starts it.
                services.AddHostedService<PostActionsServiceHostedService>();
            })
            .UseConsoleLifetime()
            .Build();

        // RunAsync returns only once the host has stopped, so the two handlers below are attached
        // before it.
        Console.CancelKeyPress += async (_, _) => { await Shutdown().ConfigureAwait(false); };
        // Environment.Exit inside ProcessExit would wait for the exit already under way, so this
        // path does the shutdown work without it.
        AppDomain.CurrentDomain.ProcessExit += async (_, _) => { await Shutdown(false).ConfigureAwait(false); };
        // Starts the hosted service and waits until the host stops, either through
        // UseConsoleLifetime's own signal handling or through Cts being cancelled.
        await _host.RunAsync(Cts.Token).ConfigureAwait(false);
    }

    private static void ConfigureAuditServices(IServiceCollection services)
    {
        // Scoped: one instance per DI scope rather than one for the whole process.
        services.AddScoped<IFilePostActionLogService, FilePostActionLogService>();
        // 016's audit services publish on the newer bus (041), connected once on first use.
        services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusFactory>(_ =>
        {
            // Runs on the first resolution of this singleton, blocking that thread until
            // CreateEventBus finishes. A failure surfaces as an exception from the resolving call.
            var factory = new jalridex.mdss.eventbus.common.EventBusFactory();
            factory.CreateEventBus(new jalridex.mdss.eventbus.common.EventBusConfig("RABBITMQ_POSTACTIONS_PREFETCH_COUNT")).GetAwaiter().GetResult();
            return factory;
        });
        services.AddSingleton<ITenantProvider, TenantProvider>();
        // These resolve under the separate jalridex.mdss.eventbus.common namespace, so they do not
        // collide with the IEventBusFactory registered in ConfigureEventBusServices.
        services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusTenantProvider, jalridex.mdss.eventbus.common.EventBusTenantProvider>();
    }

    private static void ConfigureUtilityServices(IServiceCollection services)
    {
        services.AddSingleton<IManagedAesFactory, ManagedAesFactory>();
        services.AddSingleton<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
        services.AddSingleton<IRestClientFactory, RestClientFactory>();
        services.AddSingleton<IFileOperationsServiceFactory, FileOperationsServiceFactory>();
        services.AddSingleton<IFileInformationBuilderFactory, FileInformationBuilderFactory>();
        services.AddSingleton<IBoxMetadataCloner, BoxMetadataCloner>();
    }

    private static void ConfigureUtils(IServiceCollection services)
    {
        services.AddSingleton<IFileApi, FileApi>();
        services.AddSingleton<IPostActionCdrFileMappingHelper, PostActionCdrFileMappingHelper>();
        services.AddSingleton<IGenericProviderRetryPolicy, GenericProviderRetryPolicy>();
        // Factory lambdas let these constructors receive fixed arguments: logging is on for Graph
        // and SMB retries, and Box retries are marked as service requests.
        services.AddSingleton<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>(_ =>
            new GraphApiRetryPolicyFactory(enableLogging: true));
        services.AddSingleton<ISmbApiRetryPolicyFactory, SmbApiRetryPolicyFactory>(_ =>
            new SmbApiRetryPolicyFactory(enableLogging: true));
        services.AddSingleton<IBoxRetryPolicyFactory, BoxRetryPolicyFactory>(_ =>
            new BoxRetryPolicyFactory(isServiceRequest: true));
        // PostActionRetryPolicy keeps no instance state and reads its settings from
        // EnvironmentVariable, so one shared instance suffices.
        services.AddSingleton<IPostActionRetryPolicy, PostActionRetryPolicy>();
    }

    private static void ConfigurePostActionServices(IServiceCollection services)
    {
        ConfigureFileTagger(services);
        ConfigureDeepCdr(services);
        ConfigureMoveDeleteRemediation(services);
        services.AddSingleton<IPostActionsService, PostActionsService>();
    }

    private static void ConfigureFileTagger(IServiceCollection services)
    {
        services.AddSingleton<IFileTaggerHandler, FileTaggerHandler>();
        // AmazonFileTagger is the only IFileTagger registered, so every consumer of IFileTagger
        // receives it.
        services.AddSingleton<IFileTagger, AmazonFileTagger>();
    }

    private static void ConfigureDeepCdr(IServiceCollection services)
    {
        services.AddSingleton<IDeepCdrHandler, DeepCdrHandler>();
        services.AddSingleton<ISanitizer, Sanitizer>();
        services.AddSingleton<IRevertEncryptedFileHandler, RevertEncryptedFileHandler>();
    }

    private static void ConfigureMoveDeleteRemediation(IServiceCollection services)
    {
        services.AddSingleton<IBlockedFileMoveDeleteRemediationHandler, BlockedFileMoveDeleteRemediationHandler>();
        services.AddSingleton<ISanitizedFileMoveRemediationHandler, SanitizedFileMoveRemediationHandler>();
        services.AddSingleton<IAllowedFileMoveRemediationHandler, AllowedFileMoveRemediationHandler>();
        services.AddSingleton<IMoveDeleteRemediationService, MoveDeleteRemediationService>();
    }

    private static void ConfigureEventBusServices(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        services.AddSingleton<IEventBusService, EventBusService>();
    }

    private static void ConfigureProviders(IServiceCollection services)
    {
        services.AddSingleton<IDatabase, MongoDatabase>();
        services.AddSingleton<IFileProvider, FileProvider>();
        services.AddSingleton<IFileIdentityProvider, FileIdentityProvider>();
        services.AddSingleton<ICdrFileMappingsProvider, CdrFileMappingsProvider>();
        services.AddSingleton<IScanProvider, ScanProvider>();
        services.AddSingleton<IMetaDefenderCoreProvider, MetaDefenderCoreProvider>();
        services.AddSingleton<IStorageProvider, StorageProvider>();
    }

    private static void ConfigureStorageFactories(IServiceCollection services)
    {
        ConfigureOneDriveFactories(services);
        ConfigureAmazonFactories(services);
        ConfigureBoxFactories(services);
        ConfigureAzureFactories(services);
    }

    private static void ConfigureOneDriveFactories(IServiceCollection services)
    {
        services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();
        services.AddSingleton<IDriveRequestsFactory, DriveRequestsFactory>();
        services.AddSingleton<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
        services.AddSingleton<IOneDriveFileOperationsRequestsFactory, OneDriveFileOperationsRequestsFactory>();
    }

    private static void ConfigureAmazonFactories(IServiceCollection services)
    {
        services.AddSingleton<IAmazonClientFactory, AmazonClientFactory>();
    }

    private static void ConfigureBoxFactories(IServiceCollection services)
    {
        // Transient: each resolution builds a new instance, so no Box factory instance is shared
        // between consumers.
        services.AddTransient<IBoxClientFactory, BoxClientFactory>();
        services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
        services.AddTransient<IBoxFileOperationsRequestsFactory, BoxFileOperationsRequestsFactory>();
        services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
        services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
        services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
    }

    private static void ConfigureAzureFactories(IServiceCollection services)
    {
        services.AddSingleton<IAzureBlobClientFactory, AzureBlobClientFactory>();
        services.AddSingleton<IAzureBlobRequestsFactory, AzureBlobRequestsFactory>();
        // Within this group, only the upload requests factory is transient; the client and
        // requests factories are shared singletons.
        services.AddTransient<IBlobUploadRequestsFactory, BlobUploadRequestsFactory>();
    }

    /// <summary>
    /// Cancels the run token first so RunAsync unwinds, then stops and disposes the host, then ends
    /// the process with exit code 0 whatever happened before, unless the process is already exiting.
    /// </summary>
    public static async Task Shutdown(bool exitProcess = true)
    {
        ServiceLogger.Log(LoggerName.PostActionService, "Initiated shut down...", LogLevel.INF);
        // Cancelled before StopAsync, so the RunAsync call in Main is already stopping when the
        // host is stopped explicitly below.
        Cts.Cancel();

        if (_host != null)
        {
            await _host.StopAsync();
            // After Dispose, the container and its singletons are released, so no service should
            // be resolved past this point.
            _host.Dispose();
        }

        ServiceLogger.Log(LoggerName.PostActionService, "Shut down completed.", LogLevel.INF);
        // Skipped on the ProcessExit path, where Main passes false.
        if (exitProcess) Environment.Exit(0);
    }
}
