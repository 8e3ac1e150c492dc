using System.Runtime.CompilerServices;

using Serilog;

namespace jalridex.mdss.health.status;

public interface IHealthChecker
{
    /// <summary>
    /// Gets the databases, the message broker, and Redis status.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.
    /// </param>
    /// <returns>A collection of service statuses.</returns>
    Task<IEnumerable<ServiceStatus>> GetStatusOfDeployedServices
        (CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the database status.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.
    /// </param>
    /// <returns>The database service status.</returns>
    Task<ServiceStatus> GetDatabaseStatus(CancellationToken cancellationToken);
}
