using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.grpc.client;
using Serilog;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.box.service
{
    static class Program
    {
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();
        private static IHost _host;

        public static async Task Main()
        {
            // The base appsettings.json is required and throws if absent, while the
            // environment-specific file is optional; both reload on change, and later files
            // override keys from earlier ones.
            var configuration = new ConfigurationBuilder()
                                 .AddJsonFile("appsettings.json", false, true)
                                 .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                                 .Build();

            // The logger is built before the host so that start-up failures caught below can still
            // be written.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

            try
            {
                _host = new HostBuilder()
                    .ConfigureServices((_, services) =>
                    {
                        services.AddHostedService<RemediationsHostedService>();
                        ConfigureMediatR(services);
                        ConfigureRetryPolicies(services);
                        ConfigureServices(services);

                        services.AddSingleton<IEventBusService, EventBusService>();
                        services.AddSingleton<IEventBusFactory, EventBusFactory>();
                        services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();

                        services.AddTransient<ISanitizer, Sanitizer>();
                        services.AddTransient<ISanitizerHelper, SanitizerHelper>();
                        services.AddTransient<IRestClientFactory, RestClientFactory>();
                        services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
                        services.AddTransient<IDeepCdrObjectHandlingFactory, DeepCdrObjectHandlingFactory>();
                        services.AddTransient<IObjectInformationBuilder, ObjectInformationBuilder>();
                        services.AddTransient<ISanitizedObjectRetriever, SanitizedObjectRetriever>();
                        services.AddTransient<IFileApi, FileApi>();
                        services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
                        services.AddTransient<IObjectDownloaderFactory, ObjectDownloaderFactory>();
                        services.AddTransient<IGrpcDownloaderFactory, GrpcDownloaderFactory>();
                        // The same implementation is registered under two interfaces; being
                        // transient, each resolution gets its own instance.
                        services.AddTransient<IObjectOperationsService, BoxObjectOperationsService>();
                        services.AddTransient<IBoxObjectOperationsService, BoxObjectOperationsService>();
                        services.AddTransient<IBoxClientFactory, BoxClientFactory>();
                        services.AddTransient<IBoxRetryPolicyFactory, BoxRetryPolicyFactory >();
                        services.AddTransient<IPresignedUrlService, PresignedUrlService>();
                        services.AddTransient<IBoxMetadataService, BoxMetadataService>();
                        // Singleton, unlike the other request factories, so one instance is shared
                        // across all consumers for the life of the host.
                        services.AddSingleton<IBoxObjectOperationsRequestsFactory, BoxObjectOperationsRequestsFactory>();

                        ConfigureBoxRequests(services);
                    })
                    .UseConsoleLifetime()
                    .Build();
                // RunAsync returns only after the host has stopped, so the handlers below are
                // attached after shutdown and never take part in it; any code that must run on
                // Ctrl+C or process exit has to be in place before this await.
                await _host.RunAsync(Cts.Token).ConfigureAwait(false);

                Console.CancelKeyPress += async (_,_) => await Shutdown().ConfigureAwait(false);
                AppDomain.CurrentDomain.ProcessExit += async (_,_) => await Shutdown().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The exception is not passed to the log call, so only this message is recorded,
                // not the cause.
                Log.Fatal("Unable to start Box Remediations service");
            }
            finally
            {
                // Flushes buffered sinks on every exit path, including a failed start.
                Log.CloseAndFlush();
            }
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
            services.AddTransient<IRemediationRetryPolicy<ObjectDownloadException>, DownloadObjectRetryPolicy>();
            services.AddTransient<IRemediationRetryPolicy<ObjectUploadException>, UploadObjectRetryPolicy>();
            services.AddTransient<IRemediationRetryPolicy<ObjectDeleteException>, DeleteObjectRetryPolicy>();
            services.AddTransient<IRemediationRetryPolicy<ObjectRenameException>, RenameObjectRetryPolicy>();
            services.AddTransient<IRemediationRetryPolicy<ObjectCopyMetadataException>, CopyObjectMetadataRetryPolicy>();
        }

        /// <summary>
        /// Scans only this assembly, so MediatR handlers defined in referenced libraries are not
        /// picked up.
        /// </summary>
        private static void ConfigureMediatR(IServiceCollection services) => services.AddMediatR(Assembly.GetExecutingAssembly());

        private static void ConfigureBoxRequests(IServiceCollection services)
        {
            services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
            services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
            services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
            services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
        }

        /// <summary>
        /// Cancels the run token first, then stops and disposes the host if it was built, and
        /// finally terminates the process with exit code 0 regardless of how stopping went.
        /// </summary>
        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");

            Cts.Cancel();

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
