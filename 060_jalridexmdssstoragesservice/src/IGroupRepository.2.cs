/*
 * Declares the data-access contract for GroupSql rows. Lookups by id or name return a nullable
 * GroupSql, listing and counting cover all rows, and add, update and delete report success as a
 * bool.
 */
using System.Linq.Expressions;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.storages.service;

internal interface IGroupRepository
{
    Task<GroupSql?> GetById(string groupId, CancellationToken cancellationToken = default);
    Task<GroupSql?> GetByName(string name, CancellationToken cancellationToken = default);
    Task<IEnumerable<GroupSql>> GetAll(CancellationToken cancellationToken = default);
    Task<int> CountAll(CancellationToken cancellationToken = default);
    Task<bool> Add(GroupSql group, CancellationToken cancellationToken = default);
    /// <summary>
    /// The update is given as EF Core SetProperty calls that name only the columns to set, not as a
    /// whole GroupSql.
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<GroupSql>, SetPropertyCalls<GroupSql>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(string groupId, CancellationToken cancellationToken = default);
}
