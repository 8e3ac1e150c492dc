/*
 * Starts the scanning subsystem once the host reports it has started, not during StartAsync
 * itself. The registered callback resolves five services from the container and calls OnStarted on
 * each in a fixed order: scanning, load balancer, scan instance, scan pool, then telemetry. All
 * except the scanning service are awaited before the next is resolved. The cancellation token
 * given to StartAsync is the one passed to every OnStarted call. StopAsync only honours
 * cancellation and stops nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
internal sealed class ScanningServiceHostedService : IHostedService
{
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly IServiceProvider _serviceProvider;

    public ScanningServiceHostedService(
        IHostApplicationLifetime appLifetime,
        IServiceProvider serviceProvider)
    {
        _appLifetime = appLifetime;
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Log.Information("Started");
        // StartAsync returns without waiting for this callback, so host startup is not held up by
        // the services' startup work.
        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
            var scanningService = _serviceProvider.GetRequiredService<IScanningService>();
            // This OnStarted call is not awaited, unlike the four below.
            scanningService.OnStarted(cancellationToken);

            var loadBalancerService = _serviceProvider.GetRequiredService<ILoadBalancerService>();
            await loadBalancerService.OnStarted(cancellationToken);

            var scanInstanceService = _serviceProvider.GetRequiredService<IScanInstanceService>();
            await scanInstanceService.OnStarted(cancellationToken);

            var scanPoolService = _serviceProvider.GetRequiredService<IScanPoolService>();
            await scanPoolService.OnStarted(cancellationToken);

            var telemetryService = _serviceProvider.GetRequiredService<IScanningTelemetryService>();
            await telemetryService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                // An exception from any step skips every later service, and the host keeps
                // running.
                Log.Error(ex, "Service startup failed");
            }
        });
        await Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await Task.CompletedTask;
    }
}
