using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdss.discovery;

/// <summary>
/// Hosted service of the per-protocol discovery workers. Resolving IDiscoveryService builds the
/// worker's EventBusService, whose base constructor creates the bus (EventBusServiceBase with the
/// prefetch variable name), so a broker that cannot be reached fails the start. Subscriptions are
/// made once the host has started.
/// </summary>
public sealed class DiscoveryServiceHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var discoveryService = serviceProvider.GetRequiredService<IDiscoveryService>();
        Log.Information("Started");
        appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await discoveryService.OnStarted(appLifetime.ApplicationStopping);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to subscribe the discovery service");
                appLifetime.StopApplication();
            }
        });
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
