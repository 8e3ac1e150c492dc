/*
 * Runs the post-actions service within the generic host lifecycle. StartAsync logs a message and
 * defers subscription until the host signals ApplicationStarted, so the event callbacks are
 * registered only after every hosted service has started. StopAsync does nothing beyond a
 * cancellation check.
 */
using Microsoft.Extensions.Hosting;
using jalridex.mdcs.common;

namespace jalridex.mdcs.post.actions.service;

internal sealed class PostActionsServiceHostedService : IHostedService
{
    private readonly IPostActionsService _postActionsService;
    private readonly IHostApplicationLifetime _appLifetime;

    public PostActionsServiceHostedService(IPostActionsService postActionsService, IHostApplicationLifetime appLifetime)
    {
        _postActionsService = postActionsService ?? throw new ArgumentNullException(nameof(postActionsService));
        _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ServiceLogger.Log(LoggerName.PostActionsService, "Started", LogLevel.Info);
        // The callback captures the startup token and passes it to OnStarted, so that token also
        // governs the subscriptions.
        _appLifetime.ApplicationStarted.Register(() =>
        {
            _postActionsService.OnStarted(cancellationToken);
        });

        await Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await Task.CompletedTask;
    }
}
