/*
 * Extends ICachedProvider over T1 with write commands on T2 entries: add one entry, delete by
 * string id, or update by id through an EF Core SetPropertyCalls expression. Each command reports
 * its outcome as a bool.
 */
using jalridex.mdss.core.infrastructure;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

public interface IExtendedCachedProvider<T1, T2>: ICachedProvider<T1>
{
    public Task<bool> ExecuteAddCommand(T2 entry, CancellationToken cancellationToken = default);
    Task<bool> ExecuteDeleteCommand(string id, CancellationToken cancellationToken = default);
    Task<bool> ExecuteUpdateCommand(string id, Expression<Func<SetPropertyCalls<T2>, SetPropertyCalls<T2>>> updateDefinition, CancellationToken cancellationToken = default);
}
