/*
 * Entry point of the Box remediation worker. It loads appsettings.json plus an optional
 * environment-specific file, configures Serilog and creates the event bus, then builds a generic
 * host whose services come from ConfigureHost and runs it. One static CancellationTokenSource is
 * shared by the host run, the Ctrl+C handler and the process-exit handler. Startup failures are
 * logged as fatal and set exit code 1, and the finally block flushes the logger.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.oracle;
using Serilog;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.box.service
{
    static class Program
    {
        /// <summary>
        /// Cancelling this token makes RunAsync return, so it is the common stop signal for every
        /// shutdown path.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();
        /// <summary>
        /// Kept static so Shutdown can stop and dispose the same host that Main runs.
        /// </summary>
        private static IHost _host;
        private static EventBusFactory _eventBusFactory;

        public static async Task Main()
        {
            // The base file is required and reloads on change. If ASPNETCORE_ENVIRONMENT is unset,
            // the second name becomes "appsettings..json", and because that file is optional it is
            // simply skipped.
            var configuration = new ConfigurationBuilder()
                                 .AddJsonFile("appsettings.json", false, true)
                                 .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                                 .Build();

            // The logger is created before the try block so that failures while creating the bus
            // or host can still be logged.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

            try
            {
                // 041's EventBusServiceBase needs the bus created before any service resolves it.
                _eventBusFactory = new EventBusFactory();
                await _eventBusFactory.CreateEventBus(new EventBusConfig(EventBusService.RabbitBoxRemediationsPrefetchCount), Cts.Token);

                _host = new HostBuilder()
                    .ConfigureServices((_, services) => ConfigureHost(services, _eventBusFactory))
                    .UseConsoleLifetime()
                    .Build();
                // RunAsync returns only after the host has stopped, so any code that must run on
                // Ctrl+C or process exit has to be in place before this await.
                Console.CancelKeyPress += async (_,_) => await Shutdown().ConfigureAwait(false);
                // Process exit only cancels the token. RunAsync then returns and the finally block
                // flushes logs, unlike Ctrl+C, which goes through Shutdown.
                AppDomain.CurrentDomain.ProcessExit += (_,_) => Cts.Cancel();

                await _host.RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to start Box Remediations service");
                // A non-zero exit code lets whatever launched the process see that startup failed.
                Environment.ExitCode = 1;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Everything the host runs, over the given (already created) bus.
        /// </summary>
        internal static void ConfigureHost(IServiceCollection services, IEventBusFactory eventBusFactory)
        {
            // The host starts this service when RunAsync begins and stops it when the token is
            // cancelled.
            services.AddHostedService<RemediationsHostedService>();
            ConfigureMediatR(services);
            ConfigureRetryPolicies(services);
            ConfigureServices(services);

            services.AddSingleton<IEventBusService, EventBusService>();
            // Registers the instance Main already created as IEventBusFactory, the parameter's
            // static type, so every consumer shares that one bus.
            services.AddSingleton(eventBusFactory);
            services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();

            services.AddTransient<ISanitizer, Sanitizer>();
            services.AddTransient<ISanitizerHelper, SanitizerHelper>();
            services.AddTransient<IRestClientFactory, RestClientFactory>();
            services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            services.AddTransient<IDeepCdrObjectHandlingFactory, DeepCdrObjectHandlingFactory>();
            services.AddTransient<IObjectInformationBuilder, ObjectInformationBuilder>();
            // Also registered as its concrete type so it can be injected without the interface.
            // Each resolution still gets a new instance.
            services.AddTransient<ObjectInformationBuilder>();
            services.AddTransient<IStreamHelper, StreamHelper>();
            services.AddSingleton<IGrpcChannelPool, GrpcChannelPool>();
            services.AddAwsClientDependencies();
            services.AddFtpClientDependencies();
            services.AddOracleSdkClientDependencies();
            services.AddMdssHttpClient();
            services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
            services.AddTransient<IFileApi, FileApi>();
            services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
            services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
            services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
            services.AddTransient<IObjectOperationsService, BoxObjectOperationsService>();
            // The same class is registered under two interfaces as transient, so each interface
            // resolves to a separate instance.
            services.AddTransient<IBoxObjectOperationsService, BoxObjectOperationsService>();
            services.AddTransient<IBoxClientFactory, BoxClientFactory>();
            services.AddTransient<IBoxRetryPolicyFactory, BoxRetryPolicyFactory >();
            // Namespace-qualified so the types are taken from jalridex.mdcs.box.
            services.AddTransient<jalridex.mdcs.box.IPresignedUrlService, jalridex.mdcs.box.PresignedUrlService>();
            services.AddTransient<IBoxMetadataService, BoxMetadataService>();
            // Singleton, so a single factory instance is shared across the whole process lifetime.
            services.AddSingleton<IBoxObjectOperationsRequestsFactory, BoxObjectOperationsRequestsFactory>();

            ConfigureBoxRequests(services);
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IRemediationActionsService, RemediationActionsService>();
            services.AddTransient<ITriggeredActionsService, TriggeredActionsService>();
            services.AddTransient<IPreProcessRemediationActionsService, PreProcessRemediationActionsService>();
            services.AddTransient<IPostProcessRemediationActionsService, PostProcessRemediationActionsService>();
        }

        private static void ConfigureRetryPolicies(IServiceCollection services)
        {
            // This open generic registration serves IRemediationRetryPolicy<T> for any T.
            // Microsoft DI prefers a closed registration for an exact type, so the next line
            // overrides it for ObjectCopyMetadataException.
            services.AddTransient(typeof(IRemediationRetryPolicy<>), typeof(RemediationRetryPolicy<>));
            services.AddTransient<IRemediationRetryPolicy<ObjectCopyMetadataException>, CopyObjectMetadataRetryPolicy>();
        }

        /// <summary>
        /// Scans this assembly and 050, whose rollback handler the worker sends to.
        /// </summary>
        private static void ConfigureMediatR(IServiceCollection services) => services.AddMediatR(cfg =>
            cfg.RegisterServicesFromAssemblies(Assembly.GetExecutingAssembly(), typeof(IObjectOperationsService).Assembly));

        private static void ConfigureBoxRequests(IServiceCollection services)
        {
            services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
            services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
            services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
            services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
        }

        /// <summary>
        /// The token is cancelled first so RunAsync starts unwinding, then the host is stopped and
        /// disposed explicitly before the process is forced to end.
        /// </summary>
        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");

            Cts.Cancel();

            // Guards against running before the host has been built.
            if (_host != null)
            {
                await _host.StopAsync();
                _host.Dispose();
            }

            Log.Information("Shut down completed.");

            // Always exits with code 0. Exit raises ProcessExit, whose Cancel on the
            // already-cancelled token has no further effect.
            Environment.Exit(0);
        }
    }
}
