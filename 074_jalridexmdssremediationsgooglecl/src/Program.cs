/*
 * Builds configuration and logging, creates the event bus, then runs a generic host whose
 * container holds the remediation services and their storage, download and client dependencies.
 * The bus is created once, before the host starts, and the factory that created it is handed to
 * the container as a singleton. Any failure during startup or while the host runs is logged as
 * fatal and sets exit code 1, and the log is flushed on every exit.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.oracle;
using Serilog;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal static class Program
    {
        /// <summary>
        /// The same token is given to the bus creation and to the host run, so cancelling it would
        /// stop both.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new();

        public static async Task Main()
        {
            // The base settings file must exist, the environment file is optional, and both are
            // reloaded when they change on disk.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();
            // The logger is configured before the try so that the fatal error in the catch below
            // can be written.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

            try
            {
                var eventBusFactory = new EventBusFactory();
                // A failure to create the bus lands in the catch below, so the host is never built
                // and the exit code becomes 1.
                await eventBusFactory.CreateEventBus(new EventBusConfig(EventBusService.RabbitGoogleCloudRemediationsPrefetchCount), Cts.Token);

                // RunAsync returns when the console lifetime stops the host, for example on
                // Ctrl+C, or when the token is cancelled.
                await new HostBuilder()
                    .ConfigureServices((_, services) => ConfigureHost(services, eventBusFactory))
                    .UseConsoleLifetime()
                    .Build()
                    .RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to start Google Cloud Remediations service");
                Environment.ExitCode = 1;
            }
            finally
            {
                // Flushed on every exit so buffered events, including the fatal one, are written
                // before the process ends.
                await Log.CloseAndFlushAsync();
            }
        }

        /// <summary>
        /// Everything the host runs, over the given (already created) bus.
        /// </summary>
        internal static void ConfigureHost(IServiceCollection services, IEventBusFactory eventBusFactory)
        {
            services.AddHostedService<RemediationsHostedService>();
            // Request handlers are found by scanning this assembly and the one holding
            // IObjectOperationsService, so a handler placed in neither is never reached by a
            // mediator send.
            services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblies(Assembly.GetExecutingAssembly(), typeof(IObjectOperationsService).Assembly));
            // Open generic registration: each closed IRemediationRetryPolicy<T> is resolved to the
            // matching RemediationRetryPolicy<T>.
            services.AddTransient(typeof(IRemediationRetryPolicy<>), typeof(RemediationRetryPolicy<>));
            services.AddSingleton(eventBusFactory);
            services.AddSingleton<IEventBusService, EventBusService>();
            // The cancellation handler must stay a singleton: the transient remediation services
            // register token sources through it, and a scan-stopped event can cancel actions
            // started by other handler calls only through that one shared map.
            services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();
            services.AddTransient<IRemediationActionsService, RemediationActionsService>();
            services.AddTransient<ITriggeredActionsService, TriggeredActionsService>();
            services.AddTransient<IPreProcessRemediationActionsService, PreProcessRemediationActionsService>();
            services.AddTransient<IPostProcessRemediationActionsService, PostProcessRemediationActionsService>();
            services.AddTransient<ISanitizer, Sanitizer>();
            services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
            services.AddTransient<IDeepCdrObjectHandlingFactory, DeepCdrObjectHandlingFactory>();
            services.AddTransient<IObjectInformationBuilder, ObjectInformationBuilder>();
            services.AddTransient<IObjectOperationsService, GoogleCloudObjectOperationsService>();
            services.AddTransient<IGoogleCloudClientFactory, GoogleCloudClientFactory>();
            // Fully qualified to pick the Google Cloud presigned URL service among the imported
            // namespaces.
            services.AddTransient<jalridex.mdss.googlecloud.IPresignedUrlService, jalridex.mdss.googlecloud.PresignedUrlService>();
            services.AddTransient<IServiceAccountService, ServiceAccountService>();
            services.AddTransient<IStreamHelper, StreamHelper>();
            services.AddTransient<IFileApi, FileApi>();
            services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
            services.AddTransient<IRestClientFactory, RestClientFactory>();
            services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            // A singleton, so gRPC channels are pooled across all the transient downloader
            // factories.
            services.AddSingleton<IGrpcChannelPool, GrpcChannelPool>();
            services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
            services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
            // Client registrations for the Amazon, FTP and Oracle storage packages imported above,
            // plus the shared HTTP client.
            services.AddAwsClientDependencies();
            services.AddFtpClientDependencies();
            services.AddOracleSdkClientDependencies();
            services.AddMdssHttpClient();
        }
    }
}
