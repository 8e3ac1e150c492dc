/*
 * Waits until the job dispatcher is listening, then configures telemetry once. In that case it
 * copies the cached deployment ID into the deployment provider and asks for telemetry settings
 * over an event bus RPC. It applies those settings only if the reply succeeds and enables
 * telemetry. The whole step is skipped in performance mode.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal class ScanningTelemetryService : IScanningTelemetryService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ICacheHashService cacheHashService;


    public ScanningTelemetryService(
        IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Created once here and shared by the polling loop and SetDeploymentId.
        cacheHashService = _serviceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (!EnvironmentVariable.PerformanceMode)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // While the flag reads false the loop waits 10 seconds and checks again.
                // Cancelling during the delay throws out of OnStarted instead of leaving the loop
                // quietly.
                var isAvailDisp = await cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken);
                if (!isAvailDisp)
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                    continue;
                }

                await SetDeploymentId(cancellationToken);

                var response = await GetTelemetryConfig(cancellationToken);
                // A null reply only comes from the RPC throwing in GetTelemetryConfig. It ends
                // startup with the earlier telemetry setup unchanged.
                if (response == null)
                {
                    return;
                }

                // A failed result, a missing config or a disabled config all fall through to the
                // return, so no retry happens.
                if (response.Result == RpcResponse.ResultType.Success
                    && (response.TelemetryConfig?.IsEnabled ?? false)
                    )
                {
                    _serviceProvider.GetRequiredService<IMdssTelemetryManager>().Reconfigure(response.TelemetryConfig);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Logs any RPC exception and turns it into null, so a telemetry failure never stops OnStarted.
    /// </summary>
    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            var eventBusService = _serviceProvider.GetRequiredService<IEventBusService>();
            return await eventBusService.PublishGetTelemetryConfigRpcEvent(cancellationToken);
        }
        catch (Exception e)
        {
            Log.Error(e, "Telemetry initialization failed.");
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        var deploymentId = await cacheHashService.Get<string>("DeploymentId", cancellationToken);
        // A missing or blank ID only logs a warning, and an empty string is still passed to the
        // provider.
        if (string.IsNullOrWhiteSpace(deploymentId))
        {
            Log.Warning("Deployment ID is not set in cache.");
        }

        _serviceProvider.GetRequiredService<IDeploymentProvider>().SetDeploymentId(deploymentId ?? string.Empty);
    }
}
