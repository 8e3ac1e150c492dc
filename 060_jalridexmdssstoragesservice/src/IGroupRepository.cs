/*
 * Read and write access to group rows. Writes return a bool for success.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service
{
    internal interface IGroupRepository
    {
        /// <summary>
        /// Unlike the account and storage lookups, this one also takes a tenant id. Groups store
        /// TenantId as null where there is no multi-tenant support.
        /// </summary>
        Task<GroupSql> GetById(string groupId, string tenantId, CancellationToken cancellationToken = default);

        Task<IEnumerable<GroupSql>> GetAll(CancellationToken cancellationToken = default);

        Task<int> CountAll(CancellationToken cancellationToken = default);

        Task<bool> Add(GroupSql group, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates use the UpdateGroupSqlPropertyCalls type rather than the expression form used by
        /// the account and storage repositories.
        /// </summary>
        Task<bool> Update(string groupId, UpdateGroupSqlPropertyCalls updateDefinition, CancellationToken cancellationToken = default);

        Task<bool> Delete(string groupId, CancellationToken cancellationToken = default);
    }
}
