/*
 * Defers discovery startup until the host reports that the application has started. StartAsync
 * only registers a callback on ApplicationStarted and returns at once. When that event fires, the
 * callback resolves the discovery service and then the telemetry service from the container and
 * awaits OnStarted on each in turn. A failure in either is logged rather than rethrown, so it
 * cannot bring the host down. StopAsync does nothing beyond checking cancellation.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Serilog;

namespace jalridex.mdss.discovery.service;

/// <summary>
///     Hosted service that handles application lifecycle events for discovery.
/// </summary>
/// <remarks>Initializes a new instance of the DiscoveryServiceHostedService class.</remarks>
/// <param name="appLifetime">Provides notification of application lifetime events.</param>
/// <param name="serviceProvider">Service provider for retrieving services.</param>
[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring — resolves services on startup, no business logic.")]
internal sealed class DiscoveryServiceHostedService(
    IHostApplicationLifetime appLifetime,
    IServiceProvider serviceProvider) : IHostedService
{
    private readonly IHostApplicationLifetime _appLifetime = appLifetime;
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Log.Information("Started");
        // Register takes an Action, so this async lambda runs fire-and-forget; the try/catch
        // inside it is where its exceptions are observed. The cancellationToken captured here is
        // the one passed to StartAsync, not a token tied to the started event.
        _ = _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _serviceProvider.GetRequiredService<IDiscoveryService>().OnStarted(cancellationToken);
                // Telemetry starts only after discovery's OnStarted completes; if discovery
                // throws, this line is skipped and only the error is logged.
                await _serviceProvider.GetRequiredService<IDiscoveryTelemetryService>().OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Discovery startup failed");
            }
        });
        await Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await Task.CompletedTask;
    }
}
