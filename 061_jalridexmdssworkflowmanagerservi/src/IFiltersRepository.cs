/*
 * Data-access contract for Filters keyed by string id: fetch, add, delete, and update through an
 * EF Core SetPropertyCalls expression naming the properties to set. Writes return a bool, and the
 * members are declared internal.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

internal interface IFiltersRepository
{
    internal Task<Filters> GetById(string filterId, CancellationToken cancellationToken = default);

    internal Task<bool> Add(Filters filter, CancellationToken cancellationToken = default);

    internal Task<bool> Delete(string filterId, CancellationToken cancellationToken = default);

    internal Task<bool> Update(string filterId,
                               Expression<Func<SetPropertyCalls<Filters>, SetPropertyCalls<Filters>>> updateDefinition,
                               CancellationToken cancellationToken = default);
}
