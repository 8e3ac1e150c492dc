/*
 * At startup, waits until a cached flag says the job dispatcher is listening. It then copies the
 * cached deployment id into the deployment provider and requests telemetry configuration over the
 * event bus, reconfiguring telemetry only on a successful, enabled result. The cache hash service
 * is created once in the constructor and is shared by the polling loop and SetDeploymentId; the
 * other dependencies are resolved from the provider when needed. In performance mode OnStarted
 * returns at once.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;
using jalridex.mdcs.common;
using EnvironmentVariable = jalridex.mdss.caching.EnvironmentVariable;

namespace jalridex.mdss.storages;

public sealed class StorageTelemetryService : IStorageTelemetryService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ICacheHashService _cacheHashService;

    public StorageTelemetryService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;

        _cacheHashService = _serviceProvider
            .GetRequiredService<ICacheServiceFactory>()
            .CreateHashService();
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        if (!EnvironmentVariable.PerformanceMode)
        {
            // Cancellation ends the loop, and a cancellation during Task.Delay throws instead of
            // returning.
            while (!cancellationToken.IsCancellationRequested)
            {
                var jobDispatcherIsListening =
                    await _cacheHashService.Get<bool>("JobDispatcherListening", cancellationToken);

                // Polls the cached flag every ten seconds; nothing further happens until it reads
                // true.
                if (!jobDispatcherIsListening)
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                    continue;
                }
                else
                {
                    // The deployment id is pushed before the telemetry request, regardless of that
                    // request's result.
                    await SetDeploymentId(cancellationToken);

                    var getTelemetryConfigResult =
                        await GetTelemetryConfig(cancellationToken);

                    // Null means the request threw and was logged, so startup gives up without
                    // retrying.
                    if (getTelemetryConfigResult == null)
                    {
                        return;
                    }

                    if (getTelemetryConfigResult.Result == RpcResponse.ResultType.Success)
                    {
                        if (getTelemetryConfigResult.TelemetryConfig?.IsEnabled == true)
                        {
                            _serviceProvider
                                .GetRequiredService<IMdssTelemetryManager>()
                                .Reconfigure(getTelemetryConfigResult.TelemetryConfig);
                        }
                    }

                    // A failed result or a disabled config also ends here, so the request is sent
                    // once per OnStarted call.
                    return;
                }
            }
        }
    }

    private async Task<GetTelemetryConfigRpcResponse?> GetTelemetryConfig(CancellationToken cancellationToken)
    {
        try
        {
            return await _serviceProvider.GetRequiredService<IGetTelemetryEventBusService>()
                .PublishGetTelemetryConfigRpcEvent(cancellationToken);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Telemetry initialization failed.");
            return null;
        }
    }

    private async Task SetDeploymentId(CancellationToken cancellationToken)
    {
        var id = await _cacheHashService.Get<string>("DeploymentId", cancellationToken);
        // A blank id only produces a warning; the provider still receives it, with null replaced
        // by an empty string.
        if (string.IsNullOrWhiteSpace(id))
        {
            Log.Warning("Deployment ID is not set in cache.");
        }

        _serviceProvider.GetRequiredService<IDeploymentProvider>().SetDeploymentId(id ?? string.Empty);
    }
}
