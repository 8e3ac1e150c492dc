/*
 * Persistence contract for scan instances. Add, delete and update report success as a boolean.
 * Update takes an Entity Framework Core SetProperty expression, so only the properties it sets are
 * changed.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.scanning.service;

internal interface IScanInstanceRepository
{
    Task<bool> Add(ScanInstance scanInstance, CancellationToken cancellationToken = default);
    Task<bool> Delete(string scanInstanceId, CancellationToken cancellationToken = default);
    Task<IEnumerable<ScanInstance>> GetAll(CancellationToken cancellationToken = default);
    Task<IEnumerable<ScanInstance>> GetAllByScanPoolId(string scanPoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the scan-pool repository, this lookup by ID is declared non-nullable.
    /// </summary>
    Task<ScanInstance> GetById(string scanInstanceId, CancellationToken cancellationToken = default);
    Task<bool> Update(string scanInstanceId, Expression<Func<SetPropertyCalls<ScanInstance>, SetPropertyCalls<ScanInstance>>> updateDefinition, CancellationToken cancellationToken = default);
}
