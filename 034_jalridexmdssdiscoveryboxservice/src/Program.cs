/*
 * Hosts the Box discovery worker: it reads JSON configuration, sets up Serilog, registers cache,
 * event bus, discovery, factory and Box request services in a generic host, and runs two hosted
 * services until shutdown. Ctrl+C stops and disposes the host and exits the process. Process exit
 * cancels the shared token passed to RunAsync. Startup or run failures are logged as fatal and set
 * exit code 1.
 */
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdcs.box;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.caching;
using StackExchange.Redis;

namespace jalridex.mdss.discovery.box.service
{
	internal static class Program
	{
		/// <summary>
		/// Static so the Ctrl+C handler can stop and dispose the host built in Main; it is null
		/// until Build returns.
		/// </summary>
		private static IHost _host;
		/// <summary>
		/// Shared by RunAsync, the process-exit handler and Shutdown; cancelling it ends RunAsync.
		/// </summary>
		private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

		/// <summary>
		/// Entry point for start up.
		/// </summary>
		public static async Task Main()
		{
			// The environment file overrides appsettings.json and is optional; when
			// ASPNETCORE_ENVIRONMENT is unset the name becomes "appsettings..json", which is
			// simply skipped.
			var configuration = new ConfigurationBuilder()
								.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
								.AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", optional: true, reloadOnChange: true)
								.Build();

			// The logger is created before the try block so the fatal log in the catch block has
			// somewhere to write.
			Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

			try
			{
				// The ConfigureServices callback runs during Build, so a Redis connection error
				// raised in ConfigureCache surfaces here and lands in the catch block.
				_host = new HostBuilder().ConfigureServices((_, services) =>
									 {
										 ConfigureCache(services);
										 ConfigureEventBus(services);
										 ConfigureServices(services);
										 ConfigureLogging(services);
										 ConfigureFactories(services);
										 ConfigureUtils(services);
										 ConfigureBoxRequests(services);
										 services.AddHostedService<DiscoveryServiceHostedService>();
										 services.AddHostedService<StorageRequestsHandler>();
									 })
									 .UseConsoleLifetime()
									 .Build();

				// RunAsync returns only after the host stops, so the two handlers below are
				// attached before it starts.
				Console.CancelKeyPress += async (_, _) =>
										  {
											  // An async lambda on an event handler runs as async
											  // void; Shutdown ends with Environment.Exit(0), so
											  // the process exits after the host is stopped.
											  await Shutdown().ConfigureAwait(false);
										  };

				AppDomain.CurrentDomain.ProcessExit += (_, _) => Cts.Cancel();

				// Returns when the token is cancelled or the console lifetime stops the host.
				await _host.RunAsync(Cts.Token).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Log.Fatal(exception, "Unable to start Box Discovery service");
				// A non-zero exit code reports the failure to whatever started the process.
				Environment.ExitCode = 1;
			}
			finally
			{
				// Flushes buffered log events before Main returns.
				Log.CloseAndFlush();
			}
		}

		/// <summary>
		/// Configures caching.
		/// </summary>
		/// <param name="services"></param>
		private static void ConfigureCache(IServiceCollection services)
		{
			var configuration = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
			// Synchronous Redis operations time out after 10000 ms.
			configuration.SyncTimeout = 10000;
			var connectionMultiplexer = ConnectionMultiplexer.Connect(configuration);

			// The same multiplexer instance serves both the DI consumers and the cache wrapper, so
			// they share one connection.
			services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);
			services.AddSingleton<ICacheWrapper>(new CacheWrapper(connectionMultiplexer));

			services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
			services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
		}

		private static void ConfigureServices(IServiceCollection services)
		{
			services.AddTransient<IDiscoveryService, DiscoveryService>();
			services.AddTransient<IObjectEntryHandler, ObjectEntryHandler>();
			services.AddTransient<IDiscoveryRequestFinishedHandler, DiscoveryRequestFinishedHandler>();
			services.AddTransient<IObjectDiscoveredHandler, ObjectDiscoveredHandler>();
			services.AddTransient<IDownloadInformationRetriever, DownloadInformationRetriever>();

			services.AddTransient<IObjectsRetriever, ObjectsRetriever>();
			services.AddTransient<ISingleObjectRetriever, SingleObjectRetriever>();

			services.AddTransient<ITestStorageConnectionService, TestStorageConnectionService>();
			services.AddTransient<IPresignedUrlService, PresignedUrlService>();

			services.AddTransient<IStorageDiscoveryHandler, StorageDiscoveryHandler>();
			// A singleton, unlike the other services here, so every consumer shares one instance
			// and any state it holds.
			services.AddSingleton<ICancellationEventHandler, CancellationEventHandler>();

			services.AddTransient<IDirectoryDiscoveryHelper, DirectoryDiscoveryHelper>();
			services.AddTransient<IBoxClientHelper, BoxClientHelper>();
		}

		private static void ConfigureEventBus(IServiceCollection services)
		{
			services.AddSingleton<IEventBusFactory, EventBusFactory>();
			// One EventBusService is registered, and both interfaces resolve to that same instance
			// instead of getting separate singletons.
			services.AddSingleton<EventBusService>();
			services.AddSingleton<IEventBusService>(provider => provider.GetRequiredService<EventBusService>());
			services.AddSingleton<IEventBusServiceWithPresignedUrlSupport>(provider => provider.GetRequiredService<EventBusService>());
		}

		private static void ConfigureLogging(IServiceCollection services)
		{
			services.AddTransient<ICommonLogAggregator, CommonLogAggregator>();
		}

		private static void ConfigureFactories(IServiceCollection services)
		{
			services.AddTransient<IDiscoveryFactory, DiscoveryFactory>();
			services.AddTransient<IBoxClientFactory, BoxClientFactory>();
			services.AddTransient<IRtpDiscoveryFactory, RtpDiscoveryFactory>();
			services.AddTransient<IBoxValidatorFactory, BoxValidatorFactory>();
		}

		private static void ConfigureUtils(IServiceCollection services)
		{
			services.AddTransient<IManagedAesFactory, ManagedAesFactory>();
			// This factory is built for service requests (the long retry policy). Every resolution
			// gets this setting, not the default constructor.
			services.AddTransient<IBoxRetryPolicyFactory, BoxRetryPolicyFactory>(_ => new BoxRetryPolicyFactory(true));
		}

		private static void ConfigureBoxRequests(IServiceCollection services)
		{
			services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
			services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
			services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
			services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
		}

		private static async Task Shutdown()
		{
			Log.Information("Initiated shut down...");

			// Cancelling also makes RunAsync begin stopping the host; StopAsync then waits for the
			// hosted services before the host is disposed.
			Cts.Cancel();

			if (_host is not null)
			{
				await _host.StopAsync();
				_host.Dispose();
			}

			Log.Information("Shut down completed.");

			// Exit(0) ends the process even if Main has not returned; ProcessExit then cancels the
			// token again, which has no further effect.
			Environment.Exit(0);
		}
	}
}
