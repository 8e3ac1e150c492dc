namespace jalridex.mdcs.logging.service;

/// <summary>
/// Subscribes the logging service's handlers once the host has started.
/// </summary>
public interface ILoggingService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
