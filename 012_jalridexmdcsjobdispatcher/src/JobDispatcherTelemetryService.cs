using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// The dispatcher holds the telemetry settings itself, so it applies them from its own handler
/// instead of asking over the bus; nothing is configured in performance mode or while telemetry is off.
/// </summary>
internal sealed class JobDispatcherTelemetryService(IServiceProvider serviceProvider, IJobDispatcherService jobDispatcherService)
    : IJobDispatcherTelemetryService
{
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.PerformanceMode)
        {
            return;
        }

        var cacheHashService = serviceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        var deploymentId = await cacheHashService.Get<string>("DeploymentId", cancellationToken);
        serviceProvider.GetRequiredService<IDeploymentProvider>().SetDeploymentId(deploymentId ?? string.Empty);

        var response = await jobDispatcherService.GetTelemetryConfigHandler(new jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent { TenantId = string.Empty }, cancellationToken);
        if (response.Result == RpcResponse.ResultType.Success && response.TelemetryConfig?.IsEnabled == true)
        {
            serviceProvider.GetRequiredService<IMdssTelemetryManager>().Reconfigure(response.TelemetryConfig);
        }
    }
}
