/*
 * Runs a background worker that, once the host reports it has started, resolves eight services
 * from one DI scope and calls each one's OnStarted in a fixed sequence, passing the worker's
 * stopping token. ExecuteAsync only registers that callback and then returns, so host startup is
 * not held up by the services' initialisation. An exception from any OnStarted skips the ones
 * after it and is logged once.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
internal sealed class IdentityHostedService : BackgroundService
{
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly IServiceProvider _serviceProvider;

    public IdentityHostedService(
        IHostApplicationLifetime appLifetime,
        IServiceProvider serviceProvider)
    {
        _appLifetime = appLifetime;
        _serviceProvider = serviceProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Log.Information("Worker is starting...");

        // The scope is created before registration and captured by the callback, so all eight
        // services resolve from this same scope and share its scoped dependencies.
        IServiceScope scope = _serviceProvider.CreateScope();

        // Startup waits for ApplicationStarted so bus subscriptions begin only once the host is
        // fully up. The async lambda runs as fire-and-forget: exceptions are logged inside it and
        // ExecuteAsync does not wait for it.
        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                // Order matters: if one OnStarted throws, every later one is skipped, so for
                // example the telemetry service starts only after all the others succeed.
                await scope.ServiceProvider.GetRequiredService<IIdentityService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IAbacService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IResetTokenService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IRefreshTokenService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IEncryptionService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IRequestAuthenticationService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IDynamicOidcPreWarmService>().OnStarted(stoppingToken);
                await scope.ServiceProvider.GetRequiredService<IIdentityTelemetryService>().OnStarted(stoppingToken);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Service startup failed");
            }
        });

        await Task.CompletedTask;
        // This is logged right after registration, before any OnStarted has run.
        Log.Information("Worker started.");
    }
}
