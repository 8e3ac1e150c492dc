/*
 * Persistence contract for scan pools, mirroring the scan-instance repository. Lookups by ID or by
 * default type may return null, and updates take an Entity Framework Core SetProperty expression.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolRepository
{
    Task<bool> Add(ScanPool scanPool, CancellationToken cancellationToken = default);
    Task<bool> Delete(string scanPoolId, CancellationToken cancellationToken = default);
    Task<IEnumerable<ScanPool>> GetAll(CancellationToken cancellationToken = default);
    Task<ScanPool?> GetById(string scanPoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Finds the default pool for a given instance type.
    /// </summary>
    Task<ScanPool?> GetDefault(ScanInstanceType scanPoolType, CancellationToken cancellationToken = default);
    Task<bool> Update(string scanPoolId, Expression<Func<SetPropertyCalls<ScanPool>, SetPropertyCalls<ScanPool>>> updateDefinition, CancellationToken cancellationToken = default);
}
