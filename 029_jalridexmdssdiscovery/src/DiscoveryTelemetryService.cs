/*
 * Sets up telemetry once at startup. In performance mode OnStarted returns at once; otherwise it
 * polls the cache every ten seconds until the JobDispatcherListening flag reads true. It then
 * copies the cached deployment ID into the deployment provider, requests the telemetry
 * configuration over the event bus, and reconfigures the telemetry manager only for a successful
 * response with telemetry enabled. After this single pass it returns whatever the outcome, so a
 * failed request is not retried.
 */
namespace jalridex.mdss.discovery;

using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.optel;
using Serilog;

public sealed class DiscoveryTelemetryService(IServiceProvider serviceProvider) : IDiscoveryTelemetryService
{
    /// <summary>
    /// One hash service is created per instance and shared by the polling loop and SetDeploymentId.
    /// </summary>
    private readonly ICacheHashService cacheHashService = serviceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.PerformanceMode)
        {
            return;
        }
        
        while (!cancellationToken.IsCancellationRequested)
        {
            if (await cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken))
            {
                await SetDeploymentId(cancellationToken);
                GetTelemetryConfigRpcResponse? telemetryResponse = await GetTelemetryConfig(cancellationToken);
                if (telemetryResponse is not null)
                {
                    if (telemetryResponse.Result is
                        eventbus.common.RpcResponse.ResultType.Success
                       && (telemetryResponse.TelemetryConfig?.IsEnabled ?? false))
                    {
                        serviceProvider
                            .GetRequiredService<IMdssTelemetryManager>()
                            .Reconfigure(telemetryResponse.TelemetryConfig!);
                    }
                }
                
                return;
            }
            
            // Task.Delay throws when the token is cancelled mid-wait, so cancellation usually ends
            // the loop with an exception rather than through the while condition.
            await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
        }
    }
    
    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            return await serviceProvider.GetRequiredService<IGetTelemetryEventBusService>()
                .PublishGetTelemetryConfigRpcEvent(cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Telemetry initialization failed.");
            // Every exception from the request is logged and turned into null, so OnStarted skips
            // reconfiguration instead of failing.
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        var deploymentId = await cacheHashService.Get<string>("DeploymentId", cancellationToken);
        if (string.IsNullOrWhiteSpace(deploymentId))
        {
            Log.Warning("Deployment ID is not set in cache.");
        }
        
        // A missing ID only triggers a warning; the provider still receives an empty string.
        serviceProvider.GetRequiredService<IDeploymentProvider>().SetDeploymentId(deploymentId ?? string.Empty);
    }
}
