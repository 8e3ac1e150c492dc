using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using System;
using System.Threading.Tasks;

using static jalridex.mdcs.models.SecurityChecklistLog;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Security checklist Log Service
    /// </summary>
    public sealed class SecurityChecklistLogService : LogService, ISecurityChecklistLogService
    {
        /// <summary>
        /// Unlike most services here, both methods let the caller choose the audit level as well as
        /// the result.
        /// </summary>
        public SecurityChecklistLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
            : base(eventBusFactory, eventBusTenantProvider)
        {
        }

        /// <summary>
        /// Log update a check-list item
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="logLevel"></param>
        /// <param name="itemTitle"></param>
        /// <param name="itemAction"></param>
        /// <param name="user"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogUpdateSecurityChecklistItem(Storage storage, AuditLogLevel logLevel, SecurityChecklistItemTitle itemTitle, SecurityChecklistItemAction itemAction, User user, SecurityChecklistItemLogResult result, CancellationToken cancellationToken = default)
        {
            // Item updates use the nested SecurityChecklistItemLog factory, not the checklist-wide
            // one used below.
            SecurityChecklistItemLog logInfo = SecurityChecklistItemLog.CreateLog(storage, itemTitle, itemAction, user, logLevel, result);
            await PublishAddLogEvent(logInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Log action on security check-list
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="logLevel"></param>
        /// <param name="user"></param>
        /// <param name="action"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogActionOnSecurityChecklist(Storage storage, AuditLogLevel logLevel, User user, SecurityChecklistAction action, SecurityChecklistLogResult result, CancellationToken cancellationToken = default)
        {
            // Checklist-wide actions use SecurityChecklistLog.CreateLog, brought in by the static
            // using.
            SecurityChecklistLog logInfo = CreateLog(storage, user, logLevel, action, result);
            await PublishAddLogEvent(logInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
