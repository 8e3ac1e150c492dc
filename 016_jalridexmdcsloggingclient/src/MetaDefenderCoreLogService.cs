using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using System;
using System.Threading.Tasks;

using static jalridex.mdcs.models.MetaDefenderCoreLog;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Metadefender Core Log Service (Log events related to Metadefender Core)
    /// </summary>
    public sealed class MetaDefenderCoreLogService : LogService, IMetaDefenderLogService
    {
        /// <summary>
        /// Each method fixes its own action and passes the core, its pool, the user and the
        /// caller's result into one CreateLog call.
        /// </summary>
        public MetaDefenderCoreLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
            : base(eventBusFactory, eventBusTenantProvider)
        {
        }

        /// <summary>
        /// Add metadefender core log event
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogAddMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default)
        {
            // The pool is logged next to the core so the entry shows which pool the core was added
            // to.
            MetaDefenderCoreLog metaDefenderCoreLogInfo = CreateLog(metadefenderCore, corePool, MetaDefenderLogAction.Add, user, result);
            await PublishAddLogEvent(metaDefenderCoreLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Update metadefender core log event
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogUpdateMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default)
        {
            // Same fields as the add log, with the UPDATE action.
            MetaDefenderCoreLog metaDefenderCoreLogInfo = CreateLog(metadefenderCore, corePool, MetaDefenderLogAction.Update, user, result);
            await PublishAddLogEvent(metaDefenderCoreLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Remove metadefender core log event 
        /// </summary>
        /// <param name="metadefenderCore"></param>
        /// <param name="corePool"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogRemoveMetaDefenderCore(MetaDefenderCore metadefenderCore, CorePool corePool, User user, MetaDefenderLogResult result, CancellationToken cancellationToken = default)
        {
            // Same fields as the add log, with the REMOVE action.
            MetaDefenderCoreLog metaDefenderCoreLogInfo = CreateLog(metadefenderCore, corePool, MetaDefenderLogAction.Delete, user, result);
            await PublishAddLogEvent(metaDefenderCoreLogInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
