/*
 * Contract for managing one tenant's external loggers, where the four changing calls share one
 * response type and the two listing calls return the records themselves.
 */
namespace jalridex.mdcs.logging.service;

/// <summary>
/// Adds, changes, removes and lists the external loggers of the current tenant.
/// </summary>
public interface IExternalLoggerManagerService
{
    Task<ModifyExternalLoggerRpcResponse> Add(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default);

    Task<ModifyExternalLoggerRpcResponse> Update(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a whole ExternalLogger, as the other changing calls do, and not the id and flag that
    /// the repository's UpdateStatus takes.
    /// </summary>
    Task<ModifyExternalLoggerRpcResponse> UpdateStatus(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default);

    Task<ModifyExternalLoggerRpcResponse> Delete(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default);

    Task<IEnumerable<ExternalLogger>> GetAll(CancellationToken cancellationToken = default);

    Task<IEnumerable<ExternalLogger>> GetExternalLoggerConfigurations(CancellationToken cancellationToken = default);
}
