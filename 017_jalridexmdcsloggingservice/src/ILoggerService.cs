using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Writes one audit entry for the current tenant.
/// </summary>
public interface ILoggerService
{
    Task Log(LogMessageDto logEntry, CancellationToken cancellationToken = default);
}
