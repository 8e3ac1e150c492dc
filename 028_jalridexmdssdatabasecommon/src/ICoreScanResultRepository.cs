/*
 * Declares the storage operations for core scan results: adding one, updating or deleting one by
 * id, reading one by id, and reading the last full result or just its header for an object
 * identity.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface ICoreScanResultRepository
{
    Task<bool> Add(CoreScanResult coreScanResult, CancellationToken cancellationToken = default);
    Task<CoreScanResult?> GetLastByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The update definition is a chain of SetProperty calls, the form EF Core's ExecuteUpdate
    /// accepts, so a caller names only the columns it changes.
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<CoreScanResult>, SetPropertyCalls<CoreScanResult>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default);
    Task<CoreScanResultHeader?> GetLastHeaderByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<CoreScanResult?> GetById(string id, CancellationToken cancellationToken = default);
}
