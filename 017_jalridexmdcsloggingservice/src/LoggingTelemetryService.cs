/*
 * Waits at startup until the cache flag for the job dispatcher reads true. It then records the
 * deployment ID from the cache and asks over the event bus for the telemetry configuration. The
 * configuration is applied only when the reply is successful and telemetry is enabled. Performance
 * mode skips all of this.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus;
using jalridex.mdss.optel;

namespace jalridex.mdcs.logging.service;

internal class LoggingTelemetryService : ILoggingTelemetryService
{
    IServiceProvider sp;
    private readonly ICacheHashService cacheHashService;

    public LoggingTelemetryService(IServiceProvider serviceProvider)
    {
        sp = serviceProvider;
        // The hash service is created once here and reused for every cache read this service
        // makes.
        cacheHashService = sp.GetRequiredService<ICacheServiceFactory>().CreateHashService();
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.PerformanceMode)
            return;

        // Checks the flag every 10 seconds. Once the flag is true, every path returns, so the
        // setup runs at most once. Cancellation during the delay throws from Task.Delay instead of
        // ending the loop quietly.
        while (!cancellationToken.IsCancellationRequested)
        {
            bool jobDispatcherStarted = await cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken);

            if (!jobDispatcherStarted)
            {
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                continue;
            }

            await SetDeploymentId(cancellationToken);
            var response = await GetTelemetryConfig(cancellationToken);
            if (response is null)
                return;

            if (response.Result == mdss.eventbus.common.RpcResponse.ResultType.Successful)
            {
                if(response.TelemetryConfig?.IsEnabled == true )
                    sp.GetRequiredService<IMdssTelemetryManager>().Reconfigure(response.TelemetryConfig);
            }
            return;
        }        
    }

    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(
        CancellationToken cancellationToken)
    {
        try
        {
            return await sp.GetRequiredService<IEventBusService>().PublishGetTelemetryConfigRpcEvent(cancellationToken);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Telemetry initialization failed.");
            // Any exception, cancellation included, is logged and turned into null, which makes
            // OnStarted stop without applying telemetry.
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        string? scanScheduleIntervalResult = await cacheHashService.Get<string>("DeploymentId", cancellationToken);
        if (string.IsNullOrWhiteSpace(scanScheduleIntervalResult))
        {
            Serilog.Log.Warning("Deployment ID is not set in cache.");
        }
        // A missing value becomes an empty string, and a whitespace value is passed on unchanged;
        // in both cases the only other effect is the warning above.
        sp.GetRequiredService<IDeploymentProvider>().SetDeploymentId(scanScheduleIntervalResult ?? string.Empty);
    }
}
