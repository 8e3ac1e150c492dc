/*
 * Entry point of the notification service. It loads JSON settings, configures Serilog from them,
 * registers the services and runs the host until the console signals shutdown. Most dependencies
 * are transient. The event bus, the tenant providers and the template builder are singletons, and
 * NotificationServiceHostedService is the hosted service registered to run inside the host.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.notification.service
{
    internal static class Program
    {
        public static async Task Main()
        {
            // appsettings.json must exist and reloads on change. The environment-specific file
            // named by ASPNETCORE_ENVIRONMENT is optional.
            var configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", false, true)
                .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", true, true)
                .Build();

            // The static Serilog logger is assigned before the host is built, so code that logs
            // through Log during startup already uses the configured sinks.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();

            // The HostBuilder gets no configuration sources of its own; the configuration built
            // above only feeds Serilog and is not registered as a service.
            using var host = new HostBuilder()
                .ConfigureServices((_, services) => ConfigureServices(services))
                .UseConsoleLifetime()
                .Build();

            await host.RunAsync().ConfigureAwait(false);
        }

        internal static void ConfigureServices(IServiceCollection services)
        {
            // Transient registrations give every resolving consumer its own instance, while the
            // singletons below are shared for the host's lifetime.
            services.AddTransient<IManagedAesFactory, ManagedAesFactory>();

            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            services.AddSingleton<IEventBusService, EventBusService>();
            services.AddSingleton<ITenantProvider, TenantProvider>();
            services.AddSingleton<IEventBusTenantProvider, EventBusTenantProvider>();

            services.AddTransient<IDatabase, MongoDatabase>();
            services.AddTransient<IGenericProviderRetryPolicy, GenericProviderRetryPolicy>();
            services.AddTransient<ISmtpProvider, SmtpProvider>();
            services.AddTransient<IEmailNotificationsProvider, EmailNotificationsProvider>();
            services.AddTransient<IUserProvider, UserProvider>();
            services.AddTransient<IScanProvider, ScanProvider>();
            services.AddTransient<IFileProvider, FileProvider>();
            services.AddTransient<IStorageProvider, StorageProvider>();

            services.AddTransient<INotificationLogService, NotificationLogService>();

            // One pre-built instance is registered, so all email builders share the same template
            // builder.
            services.AddSingleton<IEmailTemplateBuilder>(new EmailTemplateBuilder());
            services.AddTransient<IMailDeliveryFactory, MailDeliveryFactory>();
            services.AddTransient<ISmtpConfigTester, SmtpConfigTester>();
            services.AddTransient<IEmailBuilderFactory, EmailBuilderFactory>();
            services.AddTransient<IEmailDetailsFactory, EmailDetailsFactory>();
            services.AddTransient<IEventHandlerFactory, EventHandlerFactory>();
            services.AddTransient<INotificationEventsHandler, NotificationEventsHandler>();
            services.AddTransient<INotificationService, NotificationService>();
            services.AddHostedService<NotificationServiceHostedService>();
        }
    }
}
