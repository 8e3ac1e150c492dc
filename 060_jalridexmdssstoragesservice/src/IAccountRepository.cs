/*
 * Read and write access to account rows. Lookups go by id, name, group or vendor type, and there
 * is also a full listing and a count. The write methods return a bool for success instead of the
 * entity.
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

namespace jalridex.mdss.storages.service;

/// <summary>
/// Provides support to access account data.
/// </summary>
internal interface IAccountRepository
{
    Task<AccountSql> GetById(string accountId, CancellationToken cancellationToken = default);
    Task<AccountSql> GetByName(string name, CancellationToken cancellationToken = default);
    Task<IEnumerable<AccountSql>> GetByGroupId(string groupId, CancellationToken cancellationToken = default);
    /// <summary>
    /// vendorType is the integer form of VendorType, which the accounts table stores as a nullable
    /// integer column.
    /// </summary>
    Task<IEnumerable<AccountSql>> GetAllByVendorType(int vendorType, CancellationToken cancellationToken = default);
    Task<IEnumerable<AccountSql>> GetAll(CancellationToken cancellationToken = default);
    Task<int> CountAll(CancellationToken cancellationToken = default);

    // -----      Write Methods      -----
    Task<bool> Add(AccountSql account, CancellationToken cancellationToken = default);
    /// <summary>
    /// The update is an EF Core SetPropertyCalls expression, the shape ExecuteUpdateAsync takes.
    /// Callers name only the columns to change, for example s =&gt; s.SetProperty(a =&gt; a.Name,
    /// "new").
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<AccountSql>, SetPropertyCalls<AccountSql>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(string accountId, CancellationToken cancellationToken = default);
}
