/*
 * Data-access contract for ScanWorkflowSnapshot records: list all, fetch by snapshot id, list all
 * for a scan, add, delete, and update through an EF Core SetPropertyCalls expression, with writes
 * returning a bool.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

internal interface IScanWorkflowSnapshotRepository
{
    Task<IEnumerable<ScanWorkflowSnapshot>> GetAll(CancellationToken cancellationToken = default);

    Task<ScanWorkflowSnapshot> GetById(string scanWorkflowSnapshotId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike GetAllByScanId, this returns a single snapshot for the scan rather than a list.
    /// </summary>
    Task<ScanWorkflowSnapshot> GetRunningByScanId(string scanId, CancellationToken cancellationToken = default);

    Task<IEnumerable<ScanWorkflowSnapshot>> GetAllByScanId(string scanId, CancellationToken cancellationToken = default);

    Task<bool> Add(ScanWorkflowSnapshot scanWorkflowSnapshot, CancellationToken cancellationToken = default);

    Task<bool> Update(string scanWorkflowSnapshotId, Expression<Func<SetPropertyCalls<ScanWorkflowSnapshot>, SetPropertyCalls<ScanWorkflowSnapshot>>> updateDefinition, CancellationToken cancellationToken = default);

    Task<bool> Delete(string scanWorkflowSnapshotId, CancellationToken cancellationToken = default);
}
