using jalridex.mdcs.common.Mdss;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service
{
    /// <summary>
    /// Explicit numbers keep each value fixed if members are reordered.
    /// </summary>
    public enum GroupLogAction
    {
        Add = 0,
        Update = 1,
        Delete = 2,
    }

    /// <summary>
    /// Audit records for group changes. The correlation id links each record to the request that
    /// caused it.
    /// </summary>
    internal interface IGroupLogService
    {
        /// <summary>
        /// Sends a log to contain the essential information about the new group.
        /// </summary>
        public Task LogAddGroup(GroupDto group, UserInfo user, string correlationId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a log to contain the essential information about the updated group.
        /// </summary>
        public Task LogUpdateGroup(GroupDto group, UserInfo user, string correlationId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Records the group's removal together with the acting user.
        /// </summary>
        public Task LogRemoveGroup(GroupDto group, UserInfo user, string correlationId, CancellationToken cancellationToken = default);
    }
}
