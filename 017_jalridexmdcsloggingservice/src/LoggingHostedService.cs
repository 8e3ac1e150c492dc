/*
 * Hosted service that defers the logging services' startup until the host reports it has started,
 * and stops the host if that startup fails.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "Pure lifecycle wiring, no business logic to test.")]
internal sealed class LoggingHostedService: IHostedService
{
    private readonly IHostApplicationLifetime _appLifetime;
    private readonly IServiceProvider _serviceProvider;

    public LoggingHostedService(IHostApplicationLifetime appLifetime, IServiceProvider serviceProvider)
    {
        _appLifetime = appLifetime;
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Log.Information("Started");
        // The callback runs ILoggingService.OnStarted before ILoggingTelemetryService.OnStarted;
        // the second is skipped if the first throws.
        _appLifetime.ApplicationStarted.Register(async () =>
        {
            try
            {
                await _serviceProvider.GetRequiredService<ILoggingService>().OnStarted(cancellationToken);
                await _serviceProvider.GetRequiredService<ILoggingTelemetryService>().OnStarted(cancellationToken);
            }
            catch (Exception ex)
            {
                // A failure is logged as fatal, the exit code is set to 1 and the host is asked to
                // stop. The async lambda is registered as a plain callback, so an exception
                // leaving it would not reach any caller.
                Log.Fatal(ex, "Startup callback failed");
                Environment.ExitCode = 1;
                _appLifetime.StopApplication();
            }
        });
        
        await Task.CompletedTask;
    }

    /// <summary>
    /// Stopping releases nothing beyond the cancellation check.
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await Task.CompletedTask;
    }
}
