/*
 * Waits at startup until a cached flag says the job dispatcher is listening. It then copies the
 * cached deployment ID into the deployment provider and asks for telemetry settings over the event
 * bus. Telemetry is reconfigured only when the reply succeeds and has telemetry enabled. After the
 * first config attempt the loop ends, whatever the outcome, and performance mode skips everything.
 */
using jalridex.mdss.caching;
using jalridex.mdcs.common;
using jalridex.mdss.optel;
using Serilog;
using jalridex.mdss.eventbus;

namespace jalridex.mdss.identity.service;

internal sealed class IdentityTelemetryService : IIdentityTelemetryService
{
    private readonly ICacheHashService cacheHashService;
    private readonly IServiceProvider _services;

    public IdentityTelemetryService(IServiceProvider serviceProvider)
    {
        _services = serviceProvider;
        // The hash service is created once here and shared by the flag read in OnStarted and the
        // ID read in SetDeploymentId.
        cacheHashService = _services.GetRequiredService<ICacheServiceFactory>().CreateHashService();
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.PerformanceMode)
        {
            return;
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            // Polls the flag; nothing else runs until it reads true.
            var isJobDispatcherListening = await cacheHashService
                .Get<bool>("JobDispatcherListening", cancellationToken).ConfigureAwait(false);
            
            if (!isJobDispatcherListening)
            {
                // Cancellation during this wait throws OperationCanceledException out of OnStarted
                // instead of returning quietly.
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
                continue;
            }
            
            await SetDeploymentId(cancellationToken).ConfigureAwait(false);

            var response = await GetTelemetryConfig(cancellationToken).ConfigureAwait(false);

            // Null means the RPC threw and the error was already logged, so startup gives up
            // without retrying.
            if (response is null)
            {
                return;
            }

            if (response.Result == RpcResponse.ResultType.Success)
            {
                if (response.TelemetryConfig?.IsEnabled == true)
                {
                    _services.GetRequiredService<IMdssTelemetryManager>().Reconfigure(response.TelemetryConfig);
                }
            }

            // Any non-null reply ends the loop, including errors and disabled telemetry.
            break;
        }
    }

    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            var response = await _services.GetRequiredService<IEventBusService>().PublishGetTelemetryConfigRpcEvent(cancellationToken)
                .ConfigureAwait(false);
            return response;
        }
        catch (Exception e)
        {
            Log.Error(e, "Telemetry initialization failed.");
            // Swallowing the exception turns any publish failure into a null result, which
            // OnStarted treats as a final stop.
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        var deploymentId = await cacheHashService.Get<string?>("DeploymentId", cancellationToken)
            .ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(deploymentId))
        {
            Log.Warning("Deployment ID is not set in cache.");
        }
        
        var deploymentProvider = _services.GetRequiredService<IDeploymentProvider>();
        // A missing ID is still passed on: null becomes an empty string, while a blank but
        // non-null value goes through unchanged.
        deploymentProvider.SetDeploymentId(deploymentId ?? string.Empty);
    }
}
