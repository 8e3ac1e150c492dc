/*
 * Boots a gRPC host for the licensing service: it loads JSON settings, sets up Serilog, binds
 * Kestrel to an HTTP/2-only port and runs until the console lifetime stops it. GrpcServerStartup
 * registers the Mongo database, a Redis connection with cache services, licensing helpers,
 * providers and the Box and Microsoft Graph factories, then maps LicensingService and
 * StorageLicensingService. Any exception while building or running the host is logged as fatal and
 * becomes exit code 1, and logs are flushed on every exit path.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Auth;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Graph;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.microsoft;
using jalridex.mdss.caching;
using Serilog;
using StackExchange.Redis;
using IDatabase = jalridex.mdcs.data.layer.IDatabase;

namespace jalridex.mdcs.license.service
{
    internal static class Program
    {
        /// <summary>
        /// Names the environment variable that holds the listening port; an empty or missing value
        /// falls back to 5000.
        /// </summary>
        private const string LicensingServicePortEnvName = "LICENSINGSERVICE_PORT";
        private static readonly CancellationTokenSource Cts = new();
        private static IHost? _host;

        public static async Task Main()
        {
            // appsettings.json is required, and the environment-specific file named from
            // ASPNETCORE_ENVIRONMENT is optional, so an unset variable yields a missing file that
            // is skipped; both reload on change.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json",
                    true, true)
                .Build();

            // The logger is created before the host so that failures inside the try block below
            // can still be logged.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
            var grpcPort = Environment.GetEnvironmentVariable(LicensingServicePortEnvName);
            if (string.IsNullOrEmpty(grpcPort))
                grpcPort = "5000";

            try
            {
                _host = Host.CreateDefaultBuilder()
                    .UseSerilog()
                    .ConfigureWebHostDefaults(builder =>
                    {
                        builder.ConfigureKestrel(options =>
                        {
                            // int.Parse runs when Kestrel applies these options, inside the try
                            // block, so a non-numeric port ends as a fatal log with exit code 1.
                            // gRPC needs HTTP/2, and with only HTTP/2 enabled on this plaintext
                            // endpoint, HTTP/1.1 clients cannot connect.
                            options.Listen(IPAddress.Any, int.Parse(grpcPort),
                                o => o.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http2);
                        });

                        builder.UseStartup<GrpcServerStartup>();
                    })
                    .UseConsoleLifetime()
                    .Build();

                // Blocks until shutdown; startup exceptions, such as a cache connection failure
                // from ConfigureCache, land in the catch below.
                await _host.RunAsync(Cts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to start Licensing Service");
                Environment.ExitCode = 1;
            }
            finally
            {
                // Flushes buffered log events on both normal and failed exits.
                Log.CloseAndFlush();
            }
        }


        public sealed class GrpcServerStartup
        {
            public static void ConfigureServices(IServiceCollection services)
            {
                services.AddGrpc();
                services.AddSingleton<IDatabase, MongoDatabase>();

                ConfigureCache(services);

                ConfigureHelpers(services);

                ConfigureProviders(services);

                ConfigureFactories(services);

                ConfigureStoragesFactories(services);
            }

            private static void ConfigureCache(IServiceCollection services)
            {
                // Connects to the cache server right away, while services are still being
                // registered, so any exception from Connect surfaces during host startup;
                // SyncTimeout is in milliseconds, giving synchronous cache calls 10 seconds.
                var cacheOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
                cacheOptions.SyncTimeout = 10000;
                var connectionMultiplexer = ConnectionMultiplexer.Connect(cacheOptions);
                services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);
                services.AddSingleton<ICacheWrapper, CacheWrapper>();
                services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
                services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
            }

            private static void ConfigureHelpers(IServiceCollection services)
            {
                services.AddTransient<ILicenseWrapper, LicenseWrapper>();
                services.AddTransient<IUserLicenser, UserLicenser>();
            }

            private static void ConfigureFactories(IServiceCollection services)
            {
                services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
                services.AddTransient<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
                services.AddTransient<IRestClientFactory, RestClientFactory>();
                services.AddTransient<IUserRetrieverFactory, UserRetrieverFactory>();
                services.AddTransient<IProtoStorageMessageToStorageFactory, ProtoStorageMessageToStorageFactory>();
                services.AddTransient<ILicenseWrapperFactory, LicenseWrapperFactory>();
                // A factory lambda is used because the container cannot supply the flag passed to
                // the constructor.
                services.AddTransient<IGraphApiRetryPolicyFactory>(_ =>
                    new GraphApiRetryPolicyFactory(false));
            }

            private static void ConfigureProviders(IServiceCollection services)
            {
                services.AddSingleton<ILicenseProvider, LicenseProvider>();
                services.AddSingleton<IStorageProvider, StorageProvider>();
            }

            private static void ConfigureStoragesFactories(IServiceCollection services)
            {
                services.AddSingleton<IStorageQueryFactory, StorageQueryFactory>();
                ConfigureBoxFactories(services);
                ConfigureOneDriveFactories(services);
            }

            private static void ConfigureOneDriveFactories(IServiceCollection services)
            {
                services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();
                services.AddSingleton<IUsersRequestsFactory, UsersRequestsFactory>();
                services.AddSingleton<IGroupsRequestsFactory, GroupsRequestsFactory>();
            }

            private static void ConfigureBoxFactories(IServiceCollection services)
            {
                services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
                // Built by a lambda for the same reason as GraphApiRetryPolicyFactory: the
                // container cannot supply the flag.
                services.AddTransient<IBoxRetryPolicyFactory>(_ =>
                    new BoxRetryPolicyFactory(true));
                services.AddTransient<IBoxClientFactory, BoxClientFactory>();
                services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
                services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
                services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
            }

            public static void Configure(IApplicationBuilder app)
            {
                // Placed before routing so each gRPC call is logged with its completion status and
                // elapsed time.
                app.UseSerilogRequestLogging();
                app.UseRouting();
                // Each call maps one gRPC service onto the routing set up above, so both services
                // share the same port and HTTP/2 endpoint.
                app.UseEndpoints(endpoints => { endpoints.MapGrpcService<LicensingService>(); });
                app.UseEndpoints(endpoints => { endpoints.MapGrpcService<StorageLicensingService>(); });
            }
        }
    }
}
