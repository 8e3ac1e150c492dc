using jalridex.mdcs.models;
using System.Threading.Tasks;

using static jalridex.mdcs.models.SecurityChecklistLog;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Security Checklist Log Service
    /// </summary>
    public interface ISecurityChecklistLogService
    {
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
        Task LogUpdateSecurityChecklistItem(Storage storage, AuditLogLevel logLevel, SecurityChecklistItemTitle itemTitle, SecurityChecklistItemAction itemAction, User user, SecurityChecklistItemLogResult result, CancellationToken cancellationToken = default);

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
        Task LogActionOnSecurityChecklist(Storage storage, AuditLogLevel logLevel, User user, SecurityChecklistAction action, SecurityChecklistLogResult result, CancellationToken cancellationToken = default);
    }
}
