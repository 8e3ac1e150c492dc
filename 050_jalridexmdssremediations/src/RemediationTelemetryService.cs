/*
 * At startup, waits until a cache flag reports the job dispatcher as listening. It then pushes the
 * cached deployment id into the deployment provider and requests the telemetry configuration over
 * the event bus. Telemetry is reconfigured only when the reply is Ok and enabled. Performance mode
 * skips all of this, and the method ends after one configuration attempt, whatever its outcome.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Service responsible for handling telemetry initialization when the service starts.
/// </summary>
public class RemediationTelemetryService : IRemediationTelemetryService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ICacheHashService _cacheHashService;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemediationTelemetryService"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider used to resolve dependencies.</param>
    public RemediationTelemetryService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // The hash cache service is created once here and reused for every poll and the deployment
        // id read.
        _cacheHashService = _serviceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
    }

    /// <summary>
    /// Handles the startup event by initializing telemetry.
    /// </summary>
    /// <param name="cancellationToken">Token used to signal cancellation.</param>
    /// <returns>A completed task when execution finishes (unless performance mode is enabled).</returns>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.PerformanceMode)
        {
            return;
        }

        // Polls every 10 seconds. A cancellation during the delay throws
        // OperationCanceledException out of OnStarted rather than ending the loop quietly.
        while (!cancellationToken.IsCancellationRequested)
        {
            bool jobDispatcherEnabled = await _cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken);

            if (!jobDispatcherEnabled)
            {
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                continue;
            }

            await SetDeploymentId(cancellationToken);

            GetTelemetryConfigRpcResponse telemetryConfig = await GetTelemetryConfig(cancellationToken);

            // Null only comes from GetTelemetryConfig catching an exception it has already logged,
            // so no retry is made.
            if (telemetryConfig is null)
            {
                return;
            }

            if (telemetryConfig.Result == RpcResponse.ResultType.Ok)
            {
                if (telemetryConfig.TelemetryConfig?.IsEnabled ?? false)
                {
                    _serviceProvider.GetRequiredService<IMdssTelemetryManager>().Reconfigure(telemetryConfig.TelemetryConfig);
                }
            }

            // A reply that is not Ok, or has telemetry disabled, also ends the loop without
            // retrying.
            break;
        }
    }

    private async Task<GetTelemetryConfigRpcResponse> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            return await _serviceProvider.GetRequiredService<IGetTelemetryEventBusService>().PublishGetTelemetryConfigRpcEvent(cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Telemetry initialization failed.");
            // Every exception, including cancellation, is swallowed here and turned into null.
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        string? deploymentId = await _cacheHashService.Get<string>("DeploymentId", cancellationToken);

        if (string.IsNullOrWhiteSpace(deploymentId))
        {
            Log.Warning("Deployment ID is not set in cache.");
        }

        IDeploymentProvider deploymentProvider = _serviceProvider.GetRequiredService<IDeploymentProvider>();
        // A missing id becomes an empty string, while a whitespace-only id is passed through
        // unchanged after the warning.
        deploymentProvider.SetDeploymentId(deploymentId ?? string.Empty);
    }
}
