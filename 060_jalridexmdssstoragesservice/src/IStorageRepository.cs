/*
 * Read and write access to storage rows. The full listing and the count are limited to one tenant.
 * Other lookups go by id, name, group, vendor type or functionality, and writes return a bool for
 * success.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service
{
    /// <summary>
    /// Provides support to access storage data.
    /// </summary>
    internal interface IStorageRepository
    {
        Task<StorageSql> GetById(string storageId, CancellationToken cancellationToken = default);

        Task<StorageSql> GetByName(string name, CancellationToken cancellationToken = default);

        Task<IEnumerable<StorageSql>> GetAll(string tenantID, CancellationToken cancellationToken = default);

        Task<IEnumerable<StorageSql>> GetByGroupId(string groupId, CancellationToken cancellationToken = default);
        
        Task<IEnumerable<StorageSql>> GetAllByVendorType(int vendorType, CancellationToken cancellationToken = default);

        /// <summary>
        /// Filters by functionality, which the storages table keeps in a required text column.
        /// </summary>
        Task<IEnumerable<StorageSql>> GetAllByFunctionality(StorageFunctionality storageF, CancellationToken cancellationToken = default);

        Task<int> CountAll(string tenantID, CancellationToken cancellationToken = default);
        /// <summary>
        /// Counts storages with a given name in one tenant. This matches the unique index on (Name,
        /// TenantId), so a count above zero means Add would break that index.
        /// </summary>
        Task<int> GetCountByStorageNameAndTenant(string name, string tenantID, CancellationToken cancellationToken = default);

        Task<bool> Add(StorageSql storage, CancellationToken cancellationToken = default);

        /// <summary>
        /// The same SetPropertyCalls expression form as the account repository: only the columns
        /// named in the expression are updated.
        /// </summary>
        Task<bool> Update(string id, Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> updateDefinition, CancellationToken cancellationToken = default);

        Task<bool> Delete(string storageId, CancellationToken cancellationToken = default);
    }
}
