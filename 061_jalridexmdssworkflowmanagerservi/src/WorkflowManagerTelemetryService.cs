/*
 * Configures telemetry once at startup, unless performance mode is on. It polls a cache flag every
 * 10 seconds until the job dispatcher reports it is listening. It then copies the deployment ID
 * from the cache into the deployment provider and requests the telemetry configuration over an
 * event bus RPC. It reconfigures the telemetry manager only when the reply succeeds and the
 * configuration is enabled. At most one RPC attempt is made, and any outcome of it ends the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class WorkflowManagerTelemetryService : IWorkflowManagerTelemetryService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ICacheHashService cacheHashService;

    public WorkflowManagerTelemetryService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Created once and shared by the polling loop and SetDeploymentId.
        cacheHashService = _serviceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // In performance mode, telemetry configuration is skipped entirely.
        if (jalridex.mdss.caching.EnvironmentVariable.PerformanceMode == true)
        {
            return;
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            var jobDispatcherListening = await cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken);
            if (!jobDispatcherListening)
            {
                // A cancellation during this delay throws out of OnStarted, rather than leaving
                // the loop through the while condition.
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }
            else
            {
                // The deployment ID is set before the RPC, so it is applied even if the telemetry
                // request then fails.
                await SetDeploymentId(cancellationToken);
                var result = await GetTelemetryConfig(cancellationToken);
                if (result is null)
                {
                    // A null result means the RPC threw and the error was already logged. No retry
                    // follows.
                    break;
                }

                if (result.Result == RpcResponse.ResultType.SUCCESS)
                {
                    if (result.TelemetryConfig?.IsEnabled == true)
                    {
                        _serviceProvider.GetRequiredService<IMdssTelemetryManager>()
                            .Reconfigure(result.TelemetryConfig);
                    }
                }

                // A non-success reply or a disabled configuration also ends here, leaving
                // telemetry as it was.
                break;
            }
        }
    }

    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            var evtBus = _serviceProvider.GetRequiredService<IEventBusService>();
            var result =
                await evtBus
                    .PublishGetTelemetryConfigRpcEvent(
                        cancellationToken);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, "Telemetry initialization failed.");
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        var value = await cacheHashService.Get<string>("DeploymentId", cancellationToken);
        // A missing or blank ID only logs a warning. A null value is passed on as an empty string.
        if (string.IsNullOrWhiteSpace(value))
        {
            Serilog.Log.Warning("Deployment ID is not set in cache.");
        }
        
        _serviceProvider.GetRequiredService<IDeploymentProvider>().SetDeploymentId(value ?? string.Empty);
    }
}
