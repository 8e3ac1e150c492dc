/*
 * Starts the identity service in order: a bootstrap logger, then the event bus and its subscriber
 * queues, then the web application and both database schemas, then the request loop. Any failure
 * along the way is logged as fatal and sets exit code 1 instead of escaping Main. The log is
 * always flushed on the way out.
 */
using Serilog;

namespace jalridex.mdss.identity.service;

internal static class Program
{
    /// <summary>
    /// This is the name of an environment variable, not a count; EventBusConfig receives the name.
    /// </summary>
    private const string RabbitIdentityPrefetchCount = "RABBITMQ_IDENTITY_PREFETCH_COUNT";

    public static async Task Main(string[] args)
    {
        Log.Logger = SerilogExtensions.CreateDefaultBootstrapLogger(new LoggerConfiguration());
        using var eventBusFactory = new EventBusFactory();
        try
        {
            // The bus must exist before services are registered, because RegisterServices receives
            // the factory.
            await eventBusFactory.CreateEventBus(new EventBusConfig(RabbitIdentityPrefetchCount));
            await eventBusFactory.GetEventBusInstance().InitializeSubscriberQueues(IdentityFanoutQueues.GetSubscriberOptions());

            var app = WebApplication.CreateBuilder(args).RegisterServices(eventBusFactory).Build().ConfigureMiddleware();
            // The database contexts are resolved inside a scope that is disposed before the app
            // starts running.
            using (var scope = app.Services.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<CommonDbContext>().Database.EnsureSchemaAsync();
                await scope.ServiceProvider.GetRequiredService<IdentityDbContext>().Database.EnsureSchemaAsync();
            }

            await app.RunAsync();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unable to start Identity service");
            Environment.ExitCode = 1;
        }
        finally
        {
            await Log.CloseAndFlushAsync();
        }
    }
}
