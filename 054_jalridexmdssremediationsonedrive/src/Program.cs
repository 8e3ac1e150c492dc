/*
 * Runs the OneDrive remediation service as a console host. Main reads appsettings.json and an
 * optional environment-specific file named from ASPNETCORE_ENVIRONMENT, builds the Serilog logger
 * from that configuration, creates the event bus, and then builds and runs a generic host whose
 * container is filled by ConfigureHost and its helpers. The static Cts, _host and _eventBusFactory
 * are shared between Main and the Ctrl+C and process-exit handlers, so those handlers can cancel
 * or stop the running host. Failures during startup or the run are logged as fatal and set exit
 * code 1.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.oracle;
using jalridex.mdss.remediations;
using Serilog;

namespace jalridex.mdss.remediations.onedrive.service
{
    internal static class Program
    {
        /// <summary>
        /// This one token is passed to bus creation and to RunAsync, and both shutdown paths cancel
        /// it, so cancelling it ends the host run.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();
        /// <summary>
        /// Assigned in Main only after the bus exists; Shutdown reads it and checks it for null
        /// before stopping it.
        /// </summary>
        private static IHost _host = null!;
        private static EventBusFactory _eventBusFactory = null!;

        public static async Task Main()
        {
            // The base file must exist (optional false) and reloads on change; if the environment
            // variable is unset the second name becomes "appsettings..json", which is optional and
            // therefore skipped.
            IConfigurationRoot configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json",false,true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();
            // Built before the try so that anything thrown inside it can still be written as a
            // fatal entry.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();
            try
            {
                // 041's EventBusServiceBase needs the bus created before any service resolves it.
                _eventBusFactory = new EventBusFactory();
                // The same factory instance is later handed to ConfigureHost and registered as a
                // singleton, so every service resolves the bus created here.
                await _eventBusFactory.CreateEventBus(new EventBusConfig(EventBusService.RabbitOneDriveRemediationsPrefetchCount), Cts.Token);

                _host = new HostBuilder()
                    .ConfigureServices((_, services) => ConfigureHost(services, _eventBusFactory))
                    .UseConsoleLifetime()
                    .Build();

                // RunAsync returns only after the host has stopped, so the handlers below are
                // attached before the run starts.
                Console.CancelKeyPress += async (_, _) =>
                    await Shutdown().ConfigureAwait(false);
                // Process exit only cancels the token, which lets RunAsync return; Ctrl+C instead
                // runs Shutdown, which also stops and disposes the host and exits the process.
                AppDomain.CurrentDomain.ProcessExit += (_, _) =>
                    Cts.Cancel();

                await _host.RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Reached for exceptions from bus creation, host building or the host run itself.
                Log.Fatal(e, "Unable to start OneDrive Remediations service");
                Environment.ExitCode = 1;
            }
            finally
            {
                // Flushes buffered log entries before Main returns.
                await Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// Everything the host runs, over the given (already created) bus.
        /// </summary>
        internal static void ConfigureHost(IServiceCollection services, IEventBusFactory eventBusFactory)
        {
            // Started by RunAsync once the container is built.
            services.AddHostedService<RemediationsHostedService>();
            // AddMediatR scans this assembly and 050, so command handlers such as the one for
            // UploadObjectCommandRequest must live in the executing assembly to be
            // found.
            ConfigureMediatR(services);
            ConfigureRetryPolicies(services);
            ConfigureServices(services);
            // Singleton, so every consumer shares one event bus service.
            services.AddSingleton<IEventBusService, EventBusService>();
            // Registered as the existing instance under IEventBusFactory, not constructed by the
            // container.
            services.AddSingleton(eventBusFactory);
            services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
            services.AddTransient<ISanitizer, Sanitizer>();
            services.AddTransient<IRestClientFactory, RestClientFactory>();
            services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            services.AddTransient<IDeepCdrObjectHandlingFactory, DeepCdrObjectHandlingFactory>();
            services.AddTransient<IObjectInformationBuilder, ObjectInformationBuilder>();
            // Registered under both the interface and the concrete type, so either can be
            // requested; each resolve gives a new instance.
            services.AddTransient<ObjectInformationBuilder>();
            services.AddTransient<IStreamHelper, StreamHelper>();
            services.AddSingleton<IGrpcChannelPool, GrpcChannelPool>();
            services.AddAwsClientDependencies();
            services.AddFtpClientDependencies();
            services.AddOracleSdkClientDependencies();
            services.AddMdssHttpClient();
            // ISanitizedObjectRetriever is registered again in ConfigureServices; when a single
            // instance is resolved the container uses the last registration.
            services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
            services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
            services.AddTransient<IFileApi, FileApi>();
            services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
            services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
            services.AddTransient<IObjectOperationsService, OneDriveObjectOperationsService>();
            services.AddTransient<IUsersRequestsFactory, UsersRequestsFactory>();
            services.AddTransient<IGroupsRequestsFactory, GroupsRequestsFactory>();
            services.AddTransient<ISitesRequestsFactory, SitesRequestsFactory>();
            // Fully qualified to take these types from jalridex.mdcs.microsoft.
            services.AddTransient<jalridex.mdcs.microsoft.IPresignedUrlService, jalridex.mdcs.microsoft.PresignedUrlService>();
            ConfigureOneDriveRequests(services);
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IRemediationActionsService, RemediationActionsService>();
            services.AddTransient<ITriggeredActionsService, TriggeredActionsService>();
            services.AddTransient<IPreProcessRemediationActionsService, PreProcessRemediationActionsService>();
            services.AddTransient<IPostProcessRemediationActionsService, PostProcessRemediationActionsService>();
            services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
        }

        private static void ConfigureRetryPolicies(IServiceCollection services)
        {
            // Open generic registration: any IRemediationRetryPolicy<T> resolves to a new
            // RemediationRetryPolicy<T>.
            services.AddTransient(typeof(IRemediationRetryPolicy<>), typeof(RemediationRetryPolicy<>));
        }

        private static void ConfigureMediatR(IServiceCollection services)
        {
            services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblies(Assembly.GetExecutingAssembly(), typeof(IObjectOperationsService).Assembly));
        }

        private static void ConfigureOneDriveRequests(IServiceCollection services)
        {
            services.AddTransient<IOneDriveFileOperationsRequestsFactory, OneDriveFileOperationsRequestsFactory>();
            services.AddTransient<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
            services.AddTransient<IDriveRequestsFactory, DriveRequestsFactory>();
            services.AddTransient<IGraphServiceClientFactory, GraphServiceClientFactory>();
            services.AddTransient<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>();
        }

        /// <summary>
        /// Cancels the token first so RunAsync can return, then stops and disposes the host, and
        /// finally ends the process with exit code 0 through Environment.Exit.
        /// </summary>
        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");
            Cts.Cancel();

            // Checked because the handler can run before the host exists or after it is gone.
            if (_host != null)
            {
                await _host.StopAsync();
                _host.Dispose();
            }

            Log.Information("Shut down completed.");
            Environment.Exit(0);
        }
    }
}
