/*
 * Starts the EventBridge terraform service once the host has fully started, and hands it the
 * host's stopping token.
 */
using Microsoft.Extensions.Hosting;

namespace jalridex.mdcs.terraform.service;

public interface IEventBridgeTerraformService
{
    void OnStarted(CancellationToken cancellationToken = default);
}

internal sealed class TerraformServiceHostedService : IHostedService
{
    private readonly IEventBridgeTerraformService _eventBridgeTerraformService;
    private readonly IHostApplicationLifetime _appLifetime;

    public TerraformServiceHostedService(IEventBridgeTerraformService eventBridgeTerraformService, IHostApplicationLifetime appLifetime)
    {
        _eventBridgeTerraformService = eventBridgeTerraformService ?? throw new ArgumentNullException(nameof(eventBridgeTerraformService));
        _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // ApplicationStarted fires after every hosted service has started, so OnStarted never runs
        // during startup. Passing ApplicationStopping lets its work end when shutdown begins.
        _appLifetime.ApplicationStarted.Register(() => _eventBridgeTerraformService.OnStarted(_appLifetime.ApplicationStopping));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing is stopped here; shutdown reaches the service through the stopping token.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
