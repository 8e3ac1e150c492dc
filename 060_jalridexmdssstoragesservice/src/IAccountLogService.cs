/*
 * Defines the three account actions that are logged and the service that records an account being
 * added, updated or removed, together with the user who did it.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service
{
    /// <summary>
    /// The explicit values 0 to 2 keep each action's number fixed even if members are reordered.
    /// </summary>
    public enum AccountLogAction
    {
        Add = 0,
        Update = 1,
        Delete = 2,
    }

    internal interface IAccountLogService
    {
        /// <summary>
        /// Sends a log to contain the essential information about the new account.
        /// </summary>
        public Task LogAddAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default);

        public Task LogUpdateAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default);

        public Task LogRemoveAccount(AccountDto account, UserInfo user, CancellationToken cancellationToken = default);
    }
}
