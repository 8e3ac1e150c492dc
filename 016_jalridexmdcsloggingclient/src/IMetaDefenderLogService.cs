using jalridex.mdcs.models;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Mdc Logger (For Metadefender Core)
    /// </summary>
    public interface IMetaDefenderLogService
    {
        /// <summary>
        /// Add metadefender core event log
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogAddMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default);

        /// <summary>
        /// Update metadefender core event log
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogUpdateMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default);

        /// <summary>
        /// Remove metadefender core event log
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogRemoveMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default);
    }
}
