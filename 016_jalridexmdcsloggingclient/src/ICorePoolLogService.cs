using jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// CorePool Log Service
/// </summary>
public interface ICorePoolLogService
{
    /// <summary>
    /// Add core pool log
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogAddCorePool(CorePool corePool, User user, CorePoolLog.CorePoolLogResult result, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update core pool log
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogUpdateCorePool(CorePool corePool, User user, CorePoolLog.CorePoolLogResult result, CancellationToken cancellationToken = default);

    /// <summary>
    /// Remove core pool log
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogRemoveCorePool(CorePool corePool, User user, CorePoolLog.CorePoolLogResult result, CancellationToken cancellationToken = default);
}
