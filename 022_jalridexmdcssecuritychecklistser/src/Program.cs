/*
 * Bootstraps a console worker. It reads JSON configuration, sets up Serilog from it, registers
 * services in a generic host, and runs that host until a shared cancellation token is cancelled.
 * The Configure* helpers only fill the service collection; the host resolves those registrations
 * when RunAsync starts the hosted service. Ctrl+C goes through Shutdown, which cancels the token,
 * stops and disposes the host, then exits the process, while ProcessExit only cancels the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using Serilog;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class Program
    {
        /// <summary>
        /// Held statically so Shutdown can reach the host that Main builds; it is null until Main
        /// assigns it.
        /// </summary>
        private static IHost _host;
        /// <summary>
        /// Shared by RunAsync, the ProcessExit handler and Shutdown; cancelling it is what ends
        /// RunAsync.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

        public static async Task Main()
        {
            var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();

            // Assigned before the host is built so that logging done by the registered services
            // goes through this configured logger.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();

            _host = new HostBuilder()
                .ConfigureServices((_, services) =>
                {
                    services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
                    services.AddSingleton<IRestClientFactory, RestClientFactory>();

                    ConfigureSecurityChecklistServices(services);
                    ConfigureEventBus(services);
                    ConfigureProviders(services);
                    ConfigureAmazonS3Services(services);
                })
                .UseConsoleLifetime()
                .Build();

            Console.CancelKeyPress += async (_, _) =>
            {
                await Shutdown().ConfigureAwait(false);
            };

            AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

            // Completes once the token is cancelled or the console lifetime signals a stop.
            await _host.RunAsync(Cts.Token).ConfigureAwait(false);
        }

        internal static void ConfigureSecurityChecklistServices(IServiceCollection services)
        {
            services.AddTransient<ISecurityChecklistService, SecurityChecklistService>();
            services.AddTransient<IStorageSecurityChecklistValidatorFactory, StorageSecurityChecklistValidatorFactory>();

            // Started by the host when RunAsync begins.
            services.AddHostedService<SecurityChecklistHostedService>();

            services.AddSingleton<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
        }

        internal static void ConfigureEventBus(IServiceCollection services)
        {
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            services.AddSingleton<IEventBusService, EventBusService>();
        }

        internal static void ConfigureProviders(IServiceCollection services)
        {
            // Transient, so every consumer that resolves IDatabase gets its own MongoDatabase
            // instance.
            services.AddTransient<IDatabase, MongoDatabase>();
            services.AddTransient<ISecurityChecklistProvider, SecurityChecklistProvider>();
            services.AddTransient<IStorageProvider, StorageProvider>();
        }

        internal static void ConfigureAmazonS3Services(IServiceCollection services)
        {
            services.AddTransient<IAmazonClientFactory, AmazonClientFactory>();
            services.AddTransient<IAmazonS3SecurityChecklistItemHandlerFactory, AmazonS3SecurityChecklistItemHandlerFactory>();
            services.AddTransient<IAmazonS3SecurityChecklistItemHandlerService, AmazonS3SecurityChecklistItemHandlerService>();
            services.AddTransient<ISecurityChecklistScoreCalculator, SecurityChecklistScoreCalculator>();
        }

        private static async Task Shutdown()
        {
            Log.Information("Initiated shut down...");

            Cts.Cancel();

            if (_host != null)
            {
                // Stopping before disposing lets the hosted services run their stop logic while
                // their dependencies still exist.
                await _host.StopAsync();
                _host.Dispose();
            }

            Log.Information("Shut down completed.");

            // Ends the process with exit code 0 straight away, so the await in Main never resumes
            // after this call.
            Environment.Exit(0);
        }
    }
}
