/*
 * Starts the remediation services only after the host reports that the application has started.
 * StartAsync just registers a callback on ApplicationStarted and returns; the callback resolves
 * four services from the container and awaits OnStarted on each in a fixed order. Any exception
 * from them is logged as fatal and stops the application, and services after the failing one are
 * not started. StopAsync only checks for cancellation.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.remediations.service;

[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
internal sealed class RemediationsHostedService : IHostedService
{
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly IServiceProvider _serviceProvider;

    public RemediationsHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider)
    {
        _appLifetime = appLifetime;
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Log.Information("Started");

        // Register takes a plain Action, so this async lambda is not awaited; StartAsync returns
        // before the services below are started.
        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                IRemediationsService remediationService = _serviceProvider.GetRequiredService<IRemediationsService>();
                // Uses the token passed to StartAsync, captured by the callback, rather than a
                // token tied to ApplicationStarted.
                await remediationService.OnStarted(cancellationToken);

                IDatabaseOperationsService databaseOperations = _serviceProvider.GetRequiredService<IDatabaseOperationsService>();
                await databaseOperations.OnStarted(cancellationToken);

                IRemediationCompletedService remediationCompletedService = _serviceProvider.GetRequiredService<IRemediationCompletedService>();
                await remediationCompletedService.OnStarted(cancellationToken);

                IRemediationTelemetryService remediationTelemetryService = _serviceProvider.GetRequiredService<IRemediationTelemetryService>();
                await remediationTelemetryService.OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to subscribe the remediations services");
                // Stops the host on any startup failure, so the process does not keep running
                // without its subscriptions.
                _appLifetime.StopApplication();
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
